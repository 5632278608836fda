/*
 * Runs a search dialog for sales-return vouchers: it fills the criteria boxes from system
 * variables, then on OK builds a header filter and a detail filter and passes them to
 * StartUp.TransFilterCmd. It reports the number of matches and their totals, then lists them in a
 * FormView. If the user confirms the list, the matched rows are copied into StartUp.DsTrans, and
 * both default views are filtered to one voucher whose position is kept in FrmINSOCTPNF.iRow. The
 * OK handler must validate the dates through IsHopLe before the filter strings are built.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmReport4;
using SmErrorLib;
using SmDefine;
using LorlaNor;
using SmVcLib4;
using System.Windows.Threading;

namespace INSOCTPNF
{
    /// <summary>
    /// Interaction logic for FrmTim.xaml
    /// </summary>
    public partial class FrmTim : FormFilter
    {
        public FrmTim()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the filter id and table list on GridSearch, the control whose arrStrFilter
        /// entries are later added to both filter expressions.
        /// </summary>
        public FrmTim(string _filterID, string _tableList)
        {
            InitializeComponent();
            GridSearch.filterID = _filterID;
            GridSearch.tableList = _tableList;
        }

        private void FrmTim_Loaded(object sender, RoutedEventArgs e)
        {
            // The dates come from the same system variables that ConfirmGridView_OnOk writes back,
            // so the dialog reopens with the last period searched.
            txtNgay_ct1.Value = StartupBase.SysObj.GetSysVar("M_ngay_ct1");
            txtNgay_ct2.Value = StartupBase.SysObj.GetSysVar("M_ngay_ct2");
            txtUser.Text = StartUp.M_loc_nsd.ToString().Trim();


            txtMa_kh.SearchInit();
            txtMaDVCS.SearchInit();
            txtTk_no.SearchInit();

           
            // Builds the status list by adding a row named "Tất cả"/"All" with no ma_post, then
            // sorting on ma_post; the default string ordering puts a null key first, so that row
            // ends up at index 0.
            DataView dvStatus = StartupBase.SysObj.GetPostInfo(StartupBase.Ma_ct).DefaultView;
            DataRow drStatus = dvStatus.Table.NewRow();
            drStatus["ten_post"] = "Tất cả";
            drStatus["ten_post2"] = "All";
            dvStatus.Table.Rows.Add(drStatus);
            dvStatus = dvStatus.Table.AsEnumerable().OrderBy(x => x.Field<string>("ma_post")).AsDataView();
            txtStatus.ItemsSource = dvStatus;

            // Queued at Background priority, so it runs after the new ItemsSource has been
            // applied; it picks the first entry, "All", only when nothing is already selected.
            txtStatus.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                if (txtStatus.SelectedIndex == -1)
                    txtStatus.SelectedIndex = 0;
            }) );

            // The language option decides which name columns the lookup captions and the status
            // list use: the plain columns for "V", the columns ending in 2 for any other value.
            if (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper().Equals("V"))
            {
                if (txtMa_kh.RowResult != null) tblten_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                if (txtMaDVCS.RowResult != null) lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
                if (txtTk_no.RowResult != null) tblten_tk.Text = txtTk_no.RowResult["ten_tk"].ToString();
                txtStatus.DisplayMemberPath = "ten_post";
            }
            else
            {
                if (txtMa_kh.RowResult != null) tblten_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
                if (txtMaDVCS.RowResult != null) lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
                if (txtTk_no.RowResult != null) tblten_tk.Text = txtTk_no.RowResult["ten_tk2"].ToString();
                txtStatus.DisplayMemberPath = "ten_post2";
            }

            txtMa_qs.IsFocus = true;
            txtMa_qs.SelectAllOnFocus = true;
        }

        /// <summary>
        /// Builds the WHERE text for voucher headers from each non-empty box. Every clause after
        /// the first begins with " and ", so the expression depends on the start-date clause being
        /// present. OnOk calls IsHopLe first, and that rejects a null or empty start date.
        /// </summary>
        private string GetPhFilterExpr()
        {
            int iSoCTLen = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string tt = "";

            if (!String.IsNullOrEmpty(txtNgay_ct1.Text))
                tt += "  ngay_ct >= " + ConvertDataToSql(txtNgay_ct1.Value, typeof(DateTime));
            if (!String.IsNullOrEmpty(txtNgay_ct2.Text))
                tt += " and ngay_ct <= " + ConvertDataToSql(txtNgay_ct2.Value, typeof(DateTime));

            // Voucher numbers are left-padded with spaces to the so_ct field length so that text
            // comparison follows right alignment; with a length of 12, "45" becomes ten spaces
            // then "45".
            if (!String.IsNullOrEmpty(txtSo_ct1.Text))
                tt += " and so_ct >= " + ConvertDataToSql(txtSo_ct1.Text.Trim().PadLeft(iSoCTLen, ' '), typeof(string));
            if (!String.IsNullOrEmpty(txtSo_ct2.Text))
                tt += " and so_ct <= " + ConvertDataToSql(txtSo_ct2.Text.Trim().PadLeft(iSoCTLen, ' '), typeof(string));

            if (!String.IsNullOrEmpty(txtMa_kh.Text))
                tt += " and ma_kh = " + ConvertDataToSql(txtMa_kh.Text.Trim(), typeof(string));
            // Matches on a prefix: an entry of "131" yields ma_nx like '131%'.
            if (!String.IsNullOrEmpty(txtTk_no.Text))
                tt += " and ma_nx like " + ConvertDataToSql(txtTk_no.Text.Trim() + "%", typeof(string));
            // A user value of 1 limits the search to vouchers whose user_id is the current
            // StartUp.M_User_Id.
            if (Convert.ToInt16(txtUser.Value) == 1)
                tt += " and [user_id] = " + StartUp.M_User_Id.ToString();

            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
                tt += " and ma_dvcs LIKE " + ConvertDataToSql(txtMaDVCS.Text.Trim() + "%", typeof(string));
            if (!String.IsNullOrEmpty(txtMa_qs.Text))
                tt += " and ma_qs LIKE " + ConvertDataToSql(txtMa_qs.Text.Trim() + "%", typeof(string));
            if (!String.IsNullOrEmpty(txtMa_bp.Text))
                tt += " and ma_bp LIKE " + ConvertDataToSql(txtMa_bp.Text.Trim() + "%", typeof(string));

            // An empty status value adds no status clause, so every status is included.
            if (this.txtStatus.Value != null && !String.IsNullOrEmpty(this.txtStatus.Value.ToString().Trim()))
                tt += " and status = " + ConvertDataToSql(this.txtStatus.Value.ToString().Trim(), typeof(string));


            // Without View permission on this menu, results are limited to vouchers whose user_id0
            // is the logged-in user's id from the first UserInfo row.
            if (!SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.View, StartUp.Menu_Id))
                tt += " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();

            // Entry 0 of GridSearch.arrStrFilter holds extra header conditions and is added
            // unchanged.
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                tt += " and " + GridSearch.arrStrFilter[0];
            }

            return tt;
        }

        /// <summary>
        /// Starts from "1=1" so the detail filter is valid when GridSearch adds no condition, and
        /// any added condition can start with " and ".
        /// </summary>
        private string GetCtFilterExpr()
        {
            string tt = "1=1";
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[1]))
            {
                tt += " and " + GridSearch.arrStrFilter[1];
            }

            return tt;
        }

        /// <summary>
        /// Turns a value into a quoted SQL literal, choosing the form by the type's full name.
        /// Strings have each single quote doubled, so O'Neil becomes 'O''Neil'. Dates become eight
        /// digits in year, month, day order. Any other type is quoted through its ToString text.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string result = "";
            switch (ValueType.ToString())
            {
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
                // If focus is still inside an autocomplete box, its parent control checks the
                // pending entry first; the search stops if that check returns false.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox tb = ((Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl as AutoCompleteTextBox);
                    if (!tb.CheckLostFocus()) return;
                }

                if (!IsHopLe()) return;

                // Saves the validated dates so that FrmTim_Loaded shows them next time.
                StartupBase.SysObj.SetSysvar("M_ngay_ct1", txtNgay_ct1.dValue);
                StartupBase.SysObj.SetSysvar("M_ngay_ct2", txtNgay_ct2.dValue);

                bool OriDataLoaded = false;


                // Runs before GetPhFilterExpr and GetCtFilterExpr, which read
                // GridSearch.arrStrFilter.
                this.GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                // Sends the header and detail filters, an empty @GtFilter and @sl_ct set to -1 to
                // the shared filter command.
                StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = GetCtFilterExpr();
                StartUp.TransFilterCmd.Parameters["@GtFilter"].Value = "";
                StartUp.TransFilterCmd.Parameters["@sl_ct"].Value = -1;

                DataSet ds = DataProvider.FillCommand(StartUp.TransFilterCmd);

                int CountRow = 0;
                // Adds the nullable t_tt and t_tt_nt values of the header rows and formats each
                // with the local or foreign amount format option. The message shows the foreign
                // total first, then the local total.
                string TongPhatSinh = ds.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tt")).Sum() != null ? ds.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tt")).Sum().Value.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString()) : "0";
                string TongPhatSinhNT = ds.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tt_nt")).Sum() != null ? ds.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tt_nt")).Sum().Value.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString()) : "0";
                CountRow = ds.Tables[0].Rows.Count;
                if (CountRow > 0)
                {
                    OriDataLoaded = true;
                    ExMessageBox.Show(1545, "Có [" + CountRow.ToString() + "] chứng từ. Tổng phát sinh  [" + TongPhatSinhNT + "] / [" + TongPhatSinh + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    ExMessageBox.Show(1550, "Không có chứng từ nào như vậy! ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                if (OriDataLoaded)
                {
                    // The browse column strings are edited at most once: HiddenFieldIsSetted is
                    // set after the first successful search, so later searches reuse the edited
                    // strings.
                    if (StartUp.M_AR_CK == 0 && !StartUp.HiddenFieldIsSetted)
                    {
                        StartUp.stringBrowse1 = StartUp.EditCkFields(StartUp.stringBrowse1);
                        StartUp.stringBrowse2 = StartUp.EditCkFields(StartUp.stringBrowse2);
                    }

                    if (StartUp.M_KM_CK == 0 && !StartUp.HiddenFieldIsSetted)
                    {
                        StartUp.stringBrowse1 = StartUp.EditKmFields(StartUp.stringBrowse1);
                        StartUp.stringBrowse2 = StartUp.EditKmFields(StartUp.stringBrowse2);
                    }
                    StartUp.HiddenFieldIsSetted = true;

                    // Header and detail views are shown together and linked by stt_rec; t_tt_nt
                    // and t_tt are totalled in the list.
                    FormView dsListCT = new FormView(ds.Tables[0].DefaultView, ds.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec", 1);
                    dsListCT.ListFieldSum = "t_tt_nt;t_tt";
                    if (StartupBase.M_LAN.Equals("V")) dsListCT.frmBrw.Title = "Phieu nhap hang ban bi tra lại. Ky: " + txtNgay_ct1.Text + " -> " + txtNgay_ct2.Text;
                    else dsListCT.frmBrw.Title = "Sales return. Period: " + txtNgay_ct1.Text + " -> " + txtNgay_ct2.Text;
                    FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, dsListCT.frmBrw.oBrowseCt, StartupBase.Ma_ct, 1);
                    dsListCT.frmBrw.LanguageID = "INSOCTPNF_8";

                    // The working data set is replaced only when the list dialog returns true;
                    // otherwise the filter dialog stays open.
                    if (dsListCT.ShowDialog2())
                    {
                        // Points both views at the voucher in row 0 before the other rows are
                        // removed. Row 0 is the only header row kept.
                        StartUp.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUp.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUp.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUp.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                        int temprow = StartUp.DsTrans.Tables[0].Rows.Count;
                        int temprow2 = StartUp.DsTrans.Tables[1].Rows.Count;

                        // Removes header rows from the end down to index 1. Row 0 stays, so the
                        // copied search rows start at index 1.
                        for (int i = temprow - 1; i >= 1; i--)
                            StartUp.DsTrans.Tables[0].Rows.RemoveAt(i);

                        // Removing index 0 once for each original row clears every detail row.
                        for (int i = 0; i < temprow2; i++)
                            StartUp.DsTrans.Tables[1].Rows.RemoveAt(0);

                        temprow = 0;

                        temprow = ds.Tables[0].Rows.Count;
                        for (int i = 0; i < temprow; i++)
                            StartUp.DsTrans.Tables[0].Rows.Add(ds.Tables[0].Rows[i].ItemArray);

                        temprow = ds.Tables[1].Rows.Count;
                        for (int i = 0; i < temprow; i++)
                            StartUp.DsTrans.Tables[1].Rows.Add(ds.Tables[1].Rows[i].ItemArray);

                        //neu row list > row trans
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // Because the results start at index 1, iRow runs from 1 to the result
                            // count; with 5 results, an iRow of 9 is clamped to 5, the last copied
                            // voucher.
                            if (FrmINSOCTPNF.iRow > ds.Tables[0].Rows.Count)
                                FrmINSOCTPNF.iRow = ds.Tables[0].Rows.Count;

                            StartUp.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUp.DsTrans.Tables[0].Rows[FrmINSOCTPNF.iRow]["stt_rec"].ToString() + "'";
                            StartUp.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUp.DsTrans.Tables[0].Rows[FrmINSOCTPNF.iRow]["stt_rec"].ToString() + "'";
                        }

                        // When the list has an active record, that voucher replaces the clamped
                        // position; when it has none, the position set above remains.
                        if (dsListCT.DataGrid.ActiveRecord != null)
                        {
                            int currRow = (dsListCT.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItemIndex;
                            // neu chon duoc row thi gan irow bang curr row, hoac gan irow = trans row( trong filter)
                            // con khong thi gan irow = trans row.
                            if (currRow >= 0)
                            {
                                string stt_rec = (dsListCT.DataGrid.DataSource as System.Data.DataView)[currRow]["stt_rec"].ToString();
                                // Adds one for the row kept at index 0: grid item 2 becomes iRow
                                // 3, which is that same voucher in DsTrans.
                                FrmINSOCTPNF.iRow = currRow + 1;
                                StartUp.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                StartUp.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                            }
                        }
                        this.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Checks in order that the start date is set and valid, that the end date is set and
        /// valid, and that the start is not after the end. At the first failure it shows a message,
        /// focuses and selects the box at fault, and returns false.
        /// </summary>
        private bool IsHopLe()
        {
            if (txtNgay_ct1.Value == null || String.IsNullOrEmpty(txtNgay_ct1.Value.ToString()) || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1555, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
                return false;
            }
            if (txtNgay_ct2.Value == null || String.IsNullOrEmpty(txtNgay_ct2.Value.ToString()) || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1560, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
                return false;
            }
            if (Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value))
            {
                ExMessageBox.Show(1565, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows the customer name in the current language, or clears it when the code matched no
        /// record.
        /// </summary>
        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_kh.RowResult == null)
            {
                tblten_kh.Text = "";
            }
            else
            {
                if (StartupBase.M_LAN.Equals("V"))
                    tblten_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                else
                    tblten_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
            }
        }

        private void txtTk_no_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTk_no.RowResult == null)
            {
                tblten_tk.Text = "";
            }
            else
            {
                if (StartupBase.M_LAN.Equals("V"))
                    tblten_tk.Text = txtTk_no.RowResult["ten_tk"].ToString();
                else
                    tblten_tk.Text = txtTk_no.RowResult["ten_tk2"].ToString();
            }
        }

        /// <summary>
        /// Refills the box with StartUp.M_loc_nsd whenever it is emptied, so GetPhFilterExpr always
        /// has a value to convert.
        /// </summary>
        private void txtUser_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            if (string.IsNullOrEmpty(txtUser.Text.ToString()))
                txtUser.Text = StartUp.M_loc_nsd.ToString().Trim();
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaDVCS.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
                else
                    lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
            else
                lblTenDVCS.Text = "";
        }

        /// <summary>
        /// Clearing the code clears the name. A non-empty code with no matching record leaves the
        /// previous name shown, unlike the customer and account handlers.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
            {
                lbltenqs.Text = "";
                return;
            }

            if (txtMa_qs.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lbltenqs.Text = txtMa_qs.RowResult["ten_qs"].ToString();
                else
                    lbltenqs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();
            }
        }

        /// <summary>
        /// Follows the same rule as txtMa_qs_PreviewLostFocus: an empty code clears the name, and
        /// an unmatched code leaves the label unchanged.
        /// </summary>
        private void txtMa_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMa_bp.Text.Trim()))
            {
                lbltenbp.Text = "";
                return;
            }

            if (txtMa_bp.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lbltenbp.Text = txtMa_bp.RowResult["ten_bp"].ToString();
                else
                    lbltenbp.Text = txtMa_bp.RowResult["ten_bp2"].ToString();
            }            
        }
    }
}
