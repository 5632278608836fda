/*
 * Filters sales-return vouchers and loads the chosen set into the shared transaction data. On OK,
 * the date range is checked first. Header and detail filter strings are then built from the input
 * boxes and the search grid, and StartUp.TransFilterCmd is run. The count and totals are shown,
 * then a browse window opens. When that window is confirmed, the rows of StartUpTrans.DsTrans are
 * replaced with the results, and both of its views are filtered to one voucher. The Loaded handler
 * restores the last dates and the user filter, and fills the status list. The focus handlers show
 * the name that matches each typed code.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport4;
using SmVcLib4;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace INSOCTPN4
{
    /// <summary>
    /// Interaction logic for frmTim.xaml
    /// </summary>
    public partial class FrmTim : FormFilter
    {
        public FrmTim()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the filter id and table list to the GridSearch control before it generates its
        /// extra conditions, which later appear in arrStrFilter.
        /// </summary>
        public FrmTim(string _filterID, string _tableList)
        {
            InitializeComponent();
            GridSearch.filterID = _filterID;
            GridSearch.tableList = _tableList;
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // A pending code in an autocomplete box is resolved first; if CheckLostFocus
                // returns false, the confirm stops so an unresolved code never reaches the filter.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox AC = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (!AC.CheckLostFocus())
                        return;
                }
                if (IsHopLe())
                {
                    // Saves the dates as system variables, which FrmTim_Loaded reads back the next
                    // time this form opens.
                    StartupBase.SysObj.SetSysvar("M_ngay_ct1", txtNgay_ct1.dValue);
                    StartupBase.SysObj.SetSysvar("M_ngay_ct2", txtNgay_ct2.dValue);
                    bool bIsOK = false;
                    // Commits any cell still being edited so _GenerateSQLString sees it; that call
                    // fills arrStrFilter, which GetPhFilterExpr and GetCtFilterExpr append.
                    GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    GridSearch._GenerateSQLString();
                    StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = GetCtFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@GtFilter"].Value = "";
                    StartUp.TransFilterCmd.Parameters["@sl_ct"].Value = -1;
                    // Tables[0] is used as the voucher header list and Tables[1] as its detail
                    // lines, linked by stt_rec.
                    DataSet dsFiltered = DataProvider.FillCommand(StartUp.TransFilterCmd);
                    string strTongPS = "";
                    string strTongPS_NT = "";
                    int rowCount = 0;
                    // Sum over decimal? skips nulls and yields 0 for no rows, so .Value does not
                    // fail on an empty result; for t_tt values 100, null and 250 the total is 350,
                    // formatted with the M_IP_TIEN option.
                    strTongPS = dsFiltered.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tt")).Sum().Value.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
                    strTongPS_NT = dsFiltered.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tt_nt")).Sum().Value.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
                    rowCount = dsFiltered.Tables[0].Rows.Count;
                    if (rowCount > 0)
                    {
                        bIsOK = true;
                        // The message shows the row count, then the t_tt_nt total followed by the
                        // t_tt total.
                        ExMessageBox.Show(1545, "Có [" + rowCount.ToString() + "] chứng từ. Tổng phát sinh  [" + strTongPS_NT + "] / [" + strTongPS + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        ExMessageBox.Show(1550, "Không có chứng từ nào như vậy! ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    if (bIsOK)
                    {
                        // HiddenFieldIsSetted is set right after these edits, so EditCkFields and
                        // EditKmFields rewrite the browse field strings at most once for as long
                        // as that flag stays true.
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
                        // The browse view shows headers over their details keyed on stt_rec, and
                        // ListFieldSum names the columns it totals.
                        FormView fBrw = new FormView(dsFiltered.Tables[0].DefaultView, dsFiltered.Tables[1].DefaultView, StartUp.stringBrowse1,
                                                                        StartUp.stringBrowse2, "stt_rec", 1);
                        fBrw.ListFieldSum = "t_tt_nt;t_tt";
                        if (StartupBase.M_LAN.Equals("V"))
                            fBrw.frmBrw.Title = "Phieu nhap hang ban bi tra lại. Ky: " + txtNgay_ct1.Text + " -> " + txtNgay_ct2.Text;
                        else
                            fBrw.frmBrw.Title = "Sales return. Period: " + txtNgay_ct1.Text + " -> " + txtNgay_ct2.Text;
                        FreeCodeFieldLib.InitFreeCodeField(fBrw.frmBrw.oBrowseCt, StartupBase.Ma_ct, 1);
                        fBrw.frmBrw.LanguageID = "INSOCTPN4_8";
                        // A cancelled browse returns here, leaving DsTrans untouched and this form
                        // open.
                        if (!fBrw.ShowDialog2()) return;
                        // Both views are narrowed to the first existing header before rows are
                        // removed and added below.
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";

                        int tableNoRow0 = StartUpTrans.DsTrans.Tables[0].Rows.Count;
                        int tableNoRow1 = StartUpTrans.DsTrans.Tables[1].Rows.Count;

                        // Removes header rows from the end down to index 1, so indexes stay valid
                        // and row 0 is kept; with 4 rows, indexes 3, 2 and 1 go.
                        for (int i = tableNoRow0 - 1; i >= 1; i--)
                            StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(i);
                        // Removing at index 0 once per original row empties the detail table.
                        for (int i = 0; i < tableNoRow1; i++)
                            StartUpTrans.DsTrans.Tables[1].Rows.RemoveAt(0);
                        int rowCount_1 = 0;
                        rowCount_1 = dsFiltered.Tables[0].Rows.Count;


                        // Rows.Add with ItemArray maps values by column position, so the result
                        // tables must list columns in the same order as the DsTrans tables. Loaded
                        // headers start at index 1, after the row kept above.
                        for (int i = 0; i < rowCount_1; i++)
                            StartUpTrans.DsTrans.Tables[0].Rows.Add(dsFiltered.Tables[0].Rows[i].ItemArray);
                        rowCount_1 = dsFiltered.Tables[1].Rows.Count;
                        for (int i = 0; i < rowCount_1; i++)
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(dsFiltered.Tables[1].Rows[i].ItemArray);

                        if (dsFiltered.Tables[0].Rows.Count > 0)
                        {
                            // Because of that offset, loaded voucher k (counting from 0) sits at
                            // index k+1. Clamping iRow to the result count therefore keeps
                            // Rows[iRow] within the table; with 3 results and iRow 7, iRow becomes
                            // 3, the last loaded voucher.
                            if (FrmINSOCTPN4.iRow > dsFiltered.Tables[0].Rows.Count)
                                FrmINSOCTPN4.iRow = dsFiltered.Tables[0].Rows.Count;
                            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[FrmINSOCTPN4.iRow]["stt_rec"] + "'";
                            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[FrmINSOCTPN4.iRow]["stt_rec"] + "'";
                        }

                        // The record active in the browse grid overrides that choice. Its
                        // DataItemIndex looks up stt_rec in the grid's DataView, and iRow is
                        // stored as indx + 1 to match the same offset.
                        if (fBrw.DataGrid.ActiveRecord != null)
                        {
                            int indx = ((fBrw.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItemIndex);
                            if (indx >= 0)
                            {
                                string active_Stt_rec = (fBrw.DataGrid.DataSource as DataView)[indx]["stt_rec"].ToString();
                                FrmINSOCTPN4.iRow = indx + 1;
                                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + active_Stt_rec + "'";
                                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + active_Stt_rec + "'";
                            }

                        }
                        // The form closes only after a confirmed browse; a zero-row result leaves
                        // it open for another try.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Returns true only when both dates are present and valid and the start is not after the
        /// end. Otherwise it shows a message and focuses the faulty box. A start of the 10th with
        /// an end of the 5th fails the third test, and focus goes to the start date.
        /// </summary>
        bool IsHopLe()
        {
            if (txtNgay_ct1.Value == null || string.IsNullOrEmpty(txtNgay_ct1.Value.ToString()) || txtNgay_ct1.IsValueValid == false)
            {
                ExMessageBox.Show(1555, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
                return false;
            }
            if (txtNgay_ct2.Value == null || string.IsNullOrEmpty(txtNgay_ct2.Value.ToString()) || txtNgay_ct2.IsValueValid == false)
            {
                ExMessageBox.Show(1560, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
                return false;
            }
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(1565, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
                return false;

            }
            return true;
        }

        void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows the customer name from ten_kh when M_LAN is "V", otherwise from ten_kh2. It clears
        /// the label when the lookup found no row; the account and unit handlers below follow the
        /// same pattern.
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
        /// Unlike the handlers above, this clears the label only when the text is blank; a typed
        /// code with no lookup row leaves the previous name in place. The ma_bp handler behaves the
        /// same way.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
            {
                lbltenqs.Text = "";
            }
            else
            {
                if (txtMa_qs.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        lbltenqs.Text = txtMa_qs.RowResult["ten_qs"].ToString();
                    else
                        lbltenqs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();
                }
            }
        }

        private void txtMa_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMa_bp.Text.Trim()))
            {
                lbltenbp.Text = "";
            }
            else
            {
                if (txtMa_bp.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        lbltenbp.Text = txtMa_bp.RowResult["ten_bp"].ToString();
                    else
                        lbltenbp.Text = txtMa_bp.RowResult["ten_bp2"].ToString();
                }
            }
        }

        private void FrmTim_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the range last saved by the OK handler; the casts assume both system
            // variables hold DateTime values.
            txtNgay_ct1.Value = (DateTime)StartupBase.SysObj.GetSysVar("M_ngay_ct1");
            txtNgay_ct2.Value = (DateTime)StartupBase.SysObj.GetSysVar("M_ngay_ct2");
            txtLocNSD.Text = StartUp.M_loc_nsd.ToString().Trim();

            // Initialises the customer, unit and account lookups, so any RowResult they already
            // hold can fill the name labels below.
            txtMa_kh.SearchInit();
            txtMaDVCS.SearchInit();
            txtTk_no.SearchInit();

            // Adds an "All" row that sets only the two name columns, leaving ma_post null. The
            // default string ordering puts null first, so this row heads the sorted list.
            DataView dvTrangThai = StartupBase.SysObj.GetPostInfo(StartupBase.Ma_ct).DefaultView;
            DataRow newRow = dvTrangThai.Table.NewRow();
            newRow["ten_post"] = "Tất cả";
            newRow["ten_post2"] = "All";
            dvTrangThai.Table.Rows.Add(newRow);
            dvTrangThai = dvTrangThai.Table.AsEnumerable().OrderBy(x => x.Field<string>("ma_post")).AsDataView();
            txtStatus.ItemsSource = dvTrangThai;
            // Queued at Background priority so it runs after the new ItemsSource is applied, then
            // picks the first item ("All") only if nothing is selected.
            txtStatus.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
            {
                if (txtStatus.SelectedIndex == -1)
                    txtStatus.SelectedIndex = 0;
            }));


            // Reads the language from the M_LAN option in upper case and picks the first or second
            // name columns for the labels and the status list.
            if (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper().Equals("V"))
            {
                if (txtMa_kh.RowResult != null)
                    tblten_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();

                if (txtMaDVCS.RowResult != null)
                    lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();

                if (txtTk_no.RowResult != null)
                    tblten_tk.Text = txtTk_no.RowResult["ten_tk"].ToString();

                txtStatus.DisplayMemberPath = "ten_post";
            }
            else
            {
                if (txtMa_kh.RowResult != null)
                    tblten_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();

                if (txtMaDVCS.RowResult != null)
                    lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();

                if (txtTk_no.RowResult != null)
                    tblten_tk.Text = txtTk_no.RowResult["ten_tk2"].ToString();

                txtStatus.DisplayMemberPath = "ten_post2";
            }
            // Starts input in the ma_qs box with its text selected.
            txtMa_qs.IsFocus = true;
            txtMa_qs.SelectAllOnFocus = true;
        }

        /// <summary>
        /// Blank text is reset to StartUp.M_loc_nsd, so the user filter always has a value when
        /// GetPhFilterExpr reads it.
        /// </summary>
        private void txtLocNSD_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            if (string.IsNullOrEmpty(txtLocNSD.Text.ToString()))
                txtLocNSD.Text = StartUp.M_loc_nsd.ToString().Trim();
        }

        /// <summary>
        /// Builds the header condition. Only the start date is added without a leading "and", and
        /// IsHopLe has already made the dates non-empty when the OK handler calls this. Every later
        /// condition is appended with "and".
        /// </summary>
        string GetPhFilterExpr()
        {
            int iLen = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string strTmp = "";
            if (!string.IsNullOrEmpty(txtNgay_ct1.Text)) strTmp = strTmp + "  ngay_ct_pnf >= " + ConvertDataToSql(txtNgay_ct1.Value, typeof(DateTime));
            if (!string.IsNullOrEmpty(txtNgay_ct2.Text)) strTmp = strTmp + " and ngay_ct_pnf <= " + ConvertDataToSql(txtNgay_ct2.Value, typeof(DateTime));
            // Voucher numbers are left-padded with spaces to the so_ct field length before
            // comparison; with length 5, "25" becomes "   25".
            if (!string.IsNullOrEmpty(txtSo_ct1.Text)) strTmp = strTmp + " and so_ct_pnf >= '" + txtSo_ct1.Text.Trim().PadLeft(iLen, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtSo_ct2.Text)) strTmp = strTmp + " and so_ct_pnf <= '" + txtSo_ct2.Text.Trim().PadLeft(iLen, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMa_kh.Text)) strTmp = strTmp + " and ma_kh = " + ConvertDataToSql(txtMa_kh.Text.Trim(), typeof(string));
            // Filters ma_nx with the typed account as a prefix, so "131" also matches "1311".
            if (!string.IsNullOrEmpty(txtTk_no.Text)) strTmp = strTmp + " and ma_nx like " + ConvertDataToSql(txtTk_no.Text.Trim() + "%", typeof(string));

            // A user filter of "1" limits rows to the current user's user_id0, and "2" limits them
            // by user_id; any other value adds nothing.
            switch (txtLocNSD.Text.Trim())
            {
                case "1":
                    strTmp = strTmp + " and user_id0 = " + DalnoLio.Sys.User.M_User_Id;
                    break;
                case "2":
                    strTmp = strTmp + " and user_id = " + DalnoLio.Sys.User.M_User_Id;
                    break;
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text)) strTmp = strTmp + " and ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(txtMa_qs.Text)) strTmp = strTmp + " and ma_qs LIKE '" + txtMa_qs.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMa_bp.Text)) strTmp = strTmp + " and ma_bp LIKE '" + txtMa_bp.Text.Trim().Replace("'", "''") + "%'";
            if (txtStatus.Value != null && !string.IsNullOrEmpty(txtStatus.Value.ToString().Trim())) strTmp = strTmp + " and status = '" + txtStatus.Value.ToString().Trim().Replace("'", "''") + "'";
            // Without View permission on this menu, rows are limited to those whose user_id0 is
            // the logged-in user's id.
            if (!SysFunc.CheckPermission(SmDefine.ActionTask.View, StartupBase.Menu_Id)) strTmp = strTmp + " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) strTmp = strTmp + " and " + GridSearch.arrStrFilter[0];
            return strTmp;
        }

        /// <summary>
        /// Starts with "1=1" so the appended "and" is valid, and with no grid conditions the detail
        /// filter is just "1=1".
        /// </summary>
        string GetCtFilterExpr()
        {
            string strTmp = "1=1";
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[1]))
            {
                strTmp = strTmp + " and " + GridSearch.arrStrFilter[1];
            }
            return strTmp;
        }

        /// <summary>
        /// Wraps a value in single quotes for SQL text. A string has its quotes doubled (A'B
        /// becomes 'A''B'), a DateTime is written as eight digits in yyyyMMdd form, and any other
        /// type uses its ToString text.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string Strresult = "";

            switch (ValueType.ToString())
            {
                case "System.String":
                    Strresult = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;

                case "System.DateTime":
                    Strresult = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;

                default:
                    Strresult = string.Format("'{0}'", value);
                    break;
            }
            return Strresult;
        }
    }
}
