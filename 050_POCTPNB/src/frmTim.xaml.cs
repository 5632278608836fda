/*
 * A search dialog that lets the user filter receipt vouchers, runs the search and loads the chosen
 * results into the shared transaction data set. On load it fills default values, builds the status
 * list and shows the names of any pre-filled codes in the current language. On OK it first checks
 * that both dates are set, then builds three SQL condition strings from the fields and from
 * GridSearch, and puts them into the parameters of StartUp.TransFilterCmd. It runs that command,
 * reports the count and totals, and lets the user pick a record in a browse window. If the user
 * confirms, it replaces the rows of StartUp.DsTrans and sets FrmPoctpnb.iRow and the three row
 * filters to the chosen voucher.
 */
using DalnoLio;
using ZalsaNex;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport4;
using SmVcLib4;
using SysLib;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace POCTPNB
{
    public partial class FrmTim : FormFilter
    {
        public FrmTim()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Passes the filter id and table list to the embedded GridSearch, which turns its own grid
        /// entries into the extra conditions read through arrStrFilter.
        /// </summary>
        public FrmTim(string _filterID, string _tableList)
        {
            InitializeComponent();
            //
            GridSearch.filterID = _filterID;
            GridSearch.tableList = _tableList;
        }

        //LoadGrid
        private void FrmTim_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the user filter at the program default. GetPhFilterExpr reads "0" as no user
            // filter, "1" as user_id0 and "2" as user_id, and adds nothing for any other value.
            txtLocNSD.Text = StartUp.M_loc_nsd.ToString().Trim();

            //Set AutoComplete Box
            txtMa_kh.SearchInit();
            txtMaDVCS.SearchInit();
            txtTk_co.SearchInit();

            //Status
            DataView dvqs = StartupBase.SysObj.GetPostInfo(StartupBase.Ma_ct).DefaultView;
            // Adds an "All" row that has names but no ma_post. Field<string> returns null for it,
            // and null sorts before every string, so after the ordering it becomes item 0.
            DataRow newRow = dvqs.Table.NewRow();
            newRow["ten_post"] = "Tất cả";
            newRow["ten_post2"] = "All";
            dvqs.Table.Rows.Add(newRow);
            dvqs = dvqs.Table.AsEnumerable().OrderBy(x => x.Field<string>("ma_post")).AsDataView();
            txtStatus.ItemsSource = dvqs;
            // Runs at Background priority so it comes after pending layout and binding work. It
            // selects the first item, the "All" row, only when nothing has been selected yet.
            txtStatus.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (txtStatus.SelectedIndex == -1) txtStatus.SelectedIndex = 0;
            }));

            //language      
            if (StartupBase.M_LAN.Equals("V"))
            {
                if (txtMa_kh.RowResult != null) tblten_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                if (txtMaDVCS.RowResult != null) lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
                if (txtTk_co.RowResult != null) tblten_tk.Text = txtTk_co.RowResult["ten_tk"].ToString();

                txtStatus.DisplayMemberPath = "ten_post";
            }
            else
            {
                if (txtMa_kh.RowResult != null) tblten_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
                if (txtMaDVCS.RowResult != null) lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
                if (txtTk_co.RowResult != null) tblten_tk.Text = txtTk_co.RowResult["ten_tk2"].ToString();

                txtStatus.DisplayMemberPath = "ten_post2";
            }
            txtNgay_ct1.Focus();
        }

        //Filter
        #region Lọc

        private string GetPhFilterExpr()
        {
            // This is the width of so_ct, used below to pad the typed voucher numbers to the same
            // length.
            int so_ct_leg = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string phexpr = "";

            // The date clause is the only one written without a leading "and". IsHopLe requires
            // both dates before this runs, so every later " and" follows a condition.
            if (!string.IsNullOrEmpty(txtNgay_ct1.Text))
                phexpr = phexpr + "  ngay_ct >= " + ConvertDataToSql(txtNgay_ct1.Value, typeof(DateTime));
            if (!string.IsNullOrEmpty(txtNgay_ct2.Text))
                phexpr = phexpr + " and ngay_ct <= " + ConvertDataToSql(txtNgay_ct2.Value, typeof(DateTime));
            // Quarter code, unit code and account are matched as prefixes with LIKE. The customer
            // code must match exactly.
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
                phexpr = phexpr + " and ma_qs LIKE '" + txtMa_qs.Text.Trim().Replace("'", "''") + "%'";
            // Pads the typed number on the left with spaces to the field width before comparing it
            // as a string. For a width of 8, "123" becomes five spaces followed by "123".
            if (!string.IsNullOrEmpty(txtSo_ct1.Text))
                phexpr = phexpr + " and so_ct >= '" + txtSo_ct1.Text.Trim().PadLeft(so_ct_leg, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtSo_ct2.Text))
                phexpr = phexpr + " and so_ct <= '" + txtSo_ct2.Text.Trim().PadLeft(so_ct_leg, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMa_kh.Text))
                phexpr = phexpr + " and ma_kh = " + ConvertDataToSql(txtMa_kh.Text.Trim(), typeof(string));
            if (!string.IsNullOrEmpty(txtTk_co.Text))
                phexpr = phexpr + " and ma_nx like " + ConvertDataToSql(txtTk_co.Text.Trim() + "%", typeof(string));
            // If the status value is null or blank, no status condition is added.
            if (txtStatus.Value != null && !string.IsNullOrEmpty(txtStatus.Value.ToString().Trim()))
                phexpr = phexpr + " and status = '" + txtStatus.Value.ToString().Trim().Replace("'", "''") + "'";
            if (!(txtLocNSD.Text == "0"))
            {
                if (txtLocNSD.Text.Trim() == "1")
                    phexpr = phexpr + " and user_id0 = " + Sys.User.M_User_Id.ToString();
                else if (txtLocNSD.Text.Trim() == "2") phexpr = phexpr + " and user_id = " + Sys.User.M_User_Id.ToString();
            }

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                phexpr = phexpr + " and ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            //Phân quyền dữ liệu            
            if (!SysFunc.CheckPermission(ActionTask.View, StartupBase.Menu_Id))
                phexpr = phexpr + " AND user_id0 = " + Sys.User.M_User_Id.ToString();
            //
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                phexpr = phexpr + " and " + GridSearch.arrStrFilter[0];
            //
            return phexpr;
        }

        private string GetCtFilterExpr()
        {
            // Starts with "1=1" so that an appended condition can always begin with " and" and the
            // result is never empty.
            string ctExpr = "1=1";
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[1]))
                ctExpr = ctExpr + " and " + GridSearch.arrStrFilter[1];
            return ctExpr;
        }

        private string GetCtgtFilterExpr()
        {
            string ctExpr = "1=1";
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[2]))
                ctExpr = ctExpr + " and " + GridSearch.arrStrFilter[2];
            return ctExpr;
        }

        /// <summary>
        /// Turns a value into a quoted SQL literal. Apostrophes in strings are doubled, so O'Hara
        /// becomes 'O''Hara'. Dates are written as 'yyyyMMdd', and any other type is quoted as its
        /// ToString text. A string value must be non-null.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string converted_value = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    converted_value = $"'{(value as string).Replace("'", "''")}'";
                    break;
                case "System.DateTime":
                    converted_value = $"'{((DateTime)value).ToString("yyyyMMdd")}'";
                    break;
                default:
                    converted_value = $"'{value}'";
                    break;
            }

            return converted_value;
        }
        #endregion
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the focus is still inside an auto-complete box, its lost-focus check runs
                // first. If that check fails, the search stops, so an unchecked code is never
                // used.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox lostTextBox = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (!lostTextBox.CheckLostFocus()) { return; }
                }
                //
                if (IsHopLe())
                {
                    bool tim_thay = false;

                    //Generate Filter
                    GridSearch._GenerateSQLString();
                    //
                    GridSearch.GrdSearch.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                    StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = GetCtFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@GtFilter"].Value = GetCtgtFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@sl_ct"].Value = -1;

                    //Get Data
                    DataSet dsFind = DataProvider.FillCommand(StartUp.TransFilterCmd);

                    // Tông giá trị p/s đưa ra thông báo
                    int tongct = 0;
                    // Sum over decimal? skips nulls and gives 0 for no rows, so .Value is safe
                    // here. The totals are formatted with the currency formats from the options.
                    var sum = dsFind.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tc")).Sum();
                    string giatritotal = sum.Value.ToString(Sys.Option.M_IP_TIEN);
                    var sum1 = dsFind.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tc_nt")).Sum();
                    string giatritotal1 = sum1.Value.ToString(Sys.Option.M_IP_TIEN_NT);
                    tongct = dsFind.Tables[0].Rows.Count;
                    if (tongct > 0)
                    {
                        tim_thay = true;
                        // The message shows the number of vouchers, then the foreign-currency
                        // total, then the base-currency total.
                        ExMessageBox.Show(780, 
                            "Có [" + tongct.ToString() + "] chứng từ. Tổng phát sinh  [" + giatritotal1 + "] / [" + giatritotal + "]",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                        ExMessageBox.Show(785, "Không có chứng từ nào như vậy! ", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    //
                    if (tim_thay)
                    {
                        //Syvario
                        FormView formView = new FormView(dsFind.Tables[0].DefaultView, dsFind.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec", 1);
                        // The browse window sums the two total columns. Its title is the command
                        // caption plus the date range, in the current language.
                        formView.ListFieldSum = "t_tc_nt;t_tc";
                        if (StartupBase.M_LAN == "V") formView.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()) + ". Ky " + txtNgay_ct1.Text + " - " + txtNgay_ct2.Text;
                        else formView.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString()) + ". Period " + txtNgay_ct1.Text + " - " + txtNgay_ct2.Text;

                        SmVcLib4.FreeCodeFieldLib.InitFreeCodeField(formView.frmBrw.oBrowseCt, StartupBase.Ma_ct, 1);
                        formView.frmBrw.LanguageID = "POCTPNBTimView";
                        // If the browse is cancelled, the method returns, the dialog stays open
                        // and DsTrans is unchanged.
                        if (!formView.ShowDialog2()) return;
                        //
                        StartUp.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUp.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUp.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUp.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUp.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUp.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        //Remove Current Rows
                        int dsrows = StartUp.DsTrans.Tables[0].Rows.Count;
                        int dsrows1 = StartUp.DsTrans.Tables[1].Rows.Count;
                        int dsrows2 = StartUp.DsTrans.Tables[2].Rows.Count;
                        // Removes header rows from the end down to index 1, so index shifts never
                        // skip a row and row 0 stays. The detail tables are cleared completely by
                        // removing index 0 as many times as they have rows.
                        for (int i = dsrows - 1; i >= 1; i--)
                            StartUp.DsTrans.Tables[0].Rows.RemoveAt(i);
                        for (int i = 0; i < dsrows1; i++)
                            StartUp.DsTrans.Tables[1].Rows.RemoveAt(0);
                        for (int i = 0; i < dsrows2; i++)
                            StartUp.DsTrans.Tables[2].Rows.RemoveAt(0);
                        //Add New Rows
                        var rcount = 0;
                        rcount = dsFind.Tables[0].Rows.Count;
                        // Copies the values with ItemArray, because a DataRow cannot be added to a
                        // second table. The column order of dsFind and DsTrans must match.
                        for (int i = 0; i < rcount; i++)
                            StartUp.DsTrans.Tables[0].Rows.Add(dsFind.Tables[0].Rows[i].ItemArray);
                        rcount = dsFind.Tables[1].Rows.Count;
                        for (int i = 0; i < rcount; i++)
                            StartUp.DsTrans.Tables[1].Rows.Add(dsFind.Tables[1].Rows[i].ItemArray);
                        rcount = dsFind.Tables[2].Rows.Count;
                        for (int i = 0; i < rcount; i++)
                            StartUp.DsTrans.Tables[2].Rows.Add(dsFind.Tables[2].Rows[i].ItemArray);
                        //Set Row View
                        if (dsFind.Tables[0].Rows.Count > 0)
                        {
                            // Because row 0 is kept, the found headers sit at indices 1 to n, so
                            // iRow is 1-based among them. For example, with 5 found rows and iRow
                            // 7, iRow is capped to 5, which is the last found row.
                            if (FrmPoctpnb.iRow > dsFind.Tables[0].Rows.Count) FrmPoctpnb.iRow = dsFind.Tables[0].Rows.Count;
                            string stt_rec_g = StartUp.DsTrans.Tables[0].Rows[FrmPoctpnb.iRow]["stt_rec"].ToString();
                            StartUp.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec_g + "'";
                            StartUp.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec_g + "'";
                            StartUp.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec_g + "'";
                        }
                        //Set Active Record If need
                        if (formView.DataGrid.ActiveRecord != null)
                        {
                            int pos = (formView.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItemIndex;
                            if (pos >= 0)
                            {
                                string stt_rec_g = (formView.DataGrid.DataSource as DataView)[pos]["stt_rec"].ToString();
                                FrmPoctpnb.iRow = pos + 1;
                                StartUp.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec_g + "'";
                                StartUp.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec_g + "'";
                                StartUp.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec_g + "'";
                            }
                        }
                        //Close Form
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error is logged and the dialog stays open.
                ErrorLog.CatchMessage(ex);
            }
        }

        private bool IsHopLe()
        {
            // Checks the start date first, so the user gets one message at a time. The field with
            // the problem gets the focus with its text selected, and false stops the search.
            if (string.IsNullOrEmpty(Convert.ToString(txtNgay_ct1.Value)))
            {
                ExMessageBox.Show(790, "Hãy nhập từ ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus(); txtNgay_ct1.SelectAll();
                return false;
            }
            else if (string.IsNullOrEmpty(Convert.ToString(txtNgay_ct2.Value)))
            {
                ExMessageBox.Show(795, "Hãy nhập đến ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus(); txtNgay_ct2.SelectAll();
                return false;
            }
            else return true;
        }

        private void txtLocNSD_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // An emptied user-filter box is reset to the default, so GetPhFilterExpr never sees a
            // blank value.
            if (string.IsNullOrEmpty(txtLocNSD.Text.ToString())) txtLocNSD.Text = StartUp.M_loc_nsd.ToString().Trim();
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the name when no customer matched the code. Otherwise it shows the name in
            // the current language. The next two handlers do the same for the account and the
            // unit.
            if (txtMa_kh.RowResult == null)
            {
                tblten_kh.Text = "";
                return;
            }
            tblten_kh.Text = (StartupBase.M_LAN.Equals("V") ? txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString());
        }

        private void txtTk_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTk_co.RowResult == null)
            {
                tblten_tk.Text = "";
                return;
            }
            tblten_tk.Text = (StartupBase.M_LAN.Equals("V") ? txtTk_co.RowResult["ten_tk"].ToString() : txtTk_co.RowResult["ten_tk2"].ToString());
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaDVCS.RowResult != null) lblTenDVCS.Text = StartupBase.M_LAN.Equals("V") ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            else
                lblTenDVCS.Text = "";
        }

        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // A blank quarter code clears the label. A code with no match leaves the previous name
            // in place.
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim())) lbltenqs.Text = "";
            else
                if (txtMa_qs.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V")) lbltenqs.Text = txtMa_qs.RowResult["ten_qs"].ToString();
                else lbltenqs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();
            }
        }
    }
}
