/*
 * Provides a search dialog that gathers dates, voucher numbers, codes, status and a user filter,
 * and turns them into three WHERE strings for StartUp.TransFilterCmd. On OK the inputs are
 * validated, the command runs, and the row count and totals are shown. A browse list of the
 * results opens next. If the user confirms it, the shared StartUpTrans.DsTrans tables are refilled
 * from the results and filtered to the chosen voucher. The date range is stored back as system
 * variables, which the Loaded handler reads the next time the dialog opens.
 */
using System;
using System.Data;
using System.Linq;
using SmDefine;
using LorlaNor;
using SmVcLib4;
using DalnoLio;
using SmErrorLib;
using SmReport4;
using Infragistics.Windows.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;

#pragma warning disable 108, 114
namespace AccountsPayableVoucher
{
    public partial class FrmTim : FormFilter
    {
        public FrmTim()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the filter id and table list to the GridSearch control, which uses them to build
        /// its extra filter strings in arrStrFilter.
        /// </summary>
        public FrmTim(string _filterID, string _tableList)
        {
            InitializeComponent();
            GridSearch.filterID = _filterID;
            GridSearch.tableList = _tableList;

            Title = SysFunc.Cat_Dau(Title);
        }

        #region Load

        /// <summary>
        /// Fills the defaults: the user-filter mode comes from the voucher settings, or 0 when the
        /// setting is DBNull, and the date range comes from the saved system variables. The name
        /// labels are set from any preloaded lookup row, in Vietnamese when M_LAN is "V" and in the
        /// second language otherwise.
        /// </summary>
        private void FrmTim_Loaded(object sender, RoutedEventArgs e)
        {
            // Lay tham so mac dinh
            txtLocNSD.Value = StartUpTrans.DmctInfo["m_loc_nsd"] == DBNull.Value ? 0 : StartUpTrans.DmctInfo["m_loc_nsd"];
            txtNgay_ct1.Value = (DateTime)StartupBase.SysObj.GetSysVar("M_ngay_ct1");
            txtNgay_ct2.Value = (DateTime)StartupBase.SysObj.GetSysVar("M_ngay_ct2");

            txtMa_kh.SearchInit();
            txtMaDVCS.SearchInit();
            txtTk_co.SearchInit();

            lbltenkh.Text = txtMa_kh.RowResult == null ? "" : StartupBase.M_LAN == "V" ? txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString();
            lblTenDVCS.Text = txtMaDVCS.RowResult == null ? "" : StartupBase.M_LAN == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            lbltentk.Text = txtTk_co.RowResult == null ? "" : StartupBase.M_LAN == "V" ? txtTk_co.RowResult["ten_tk"].ToString() : txtTk_co.RowResult["ten_tk2"].ToString();

            // ToTable makes a separate copy, so the added "All" row does not touch the table
            // GetPostInfo returned.
            var r = StartupBase.SysObj.GetPostInfo(StartupBase.Ma_ct).DefaultView.ToTable().DefaultView;
            DataRow row = r.Table.NewRow();
            row["ten_post"] = row["ten_act"] = "Tất cả";
            row["ten_post2"] = row["ten_act2"] = "All";
            r.Table.Rows.Add(row);

            // The added row's ma_post is left null, and the default string ordering puts null
            // first. The "All" entry therefore sits at index 0, which is what the deferred
            // SelectedIndex = 0 below picks.
            r = r.Table.AsEnumerable().OrderBy(x => x.Field<string>("ma_post")).AsDataView();

            txtStatus.ItemsSource = r;

            // Queued at Background priority so it runs after higher-priority work already waiting
            // on the dispatcher, such as layout of the newly loaded controls.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                txtStatus.SelectedIndex = 0;
                txtNgay_ct1.Focus();
            }), DispatcherPriority.Background);

            if (StartupBase.M_LAN.Equals("V")) txtStatus.DisplayMemberPath = "ten_post";
            else txtStatus.DisplayMemberPath = "ten_post2";
        }
        #endregion

        #region Where
        /// <summary>
        /// Builds the WHERE text for result table 0. It starts from "1=1" so every condition can
        /// simply be appended with " and ".
        /// </summary>
        private string GetPhFilterExpr()
        {
            // Voucher numbers are left-padded to the column width before the string comparison.
            // With width 5, "5" becomes "    5" and "12" becomes "   12", so "    5" sorts before
            // "   12" as the numbers do, while unpadded "5" would sort after "12".
            int len = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string expr = "1=1 ";
            if (!string.IsNullOrEmpty(txtNgay_ct1.Text))
                expr += " and ngay_ct >= " + ConvertDataToSql(txtNgay_ct1.Value, typeof(DateTime));
            if (!string.IsNullOrEmpty(txtNgay_ct2.Text))
                expr += " and ngay_ct <= " + ConvertDataToSql(txtNgay_ct2.Value, typeof(DateTime));
            if (!string.IsNullOrEmpty(txtSo_ct1.Text))
                expr += " and so_ct >= '" + txtSo_ct1.Text.Trim().PadLeft(len, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtSo_ct2.Text))
                expr += " and so_ct <= '" + txtSo_ct2.Text.Trim().PadLeft(len, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMa_kh.Text))
                expr += " and ma_kh = " + ConvertDataToSql(txtMa_kh.Text.Trim().Replace("'", "''"), typeof(string));
            // Matches by prefix: entering 331 also selects ma_nx values such as 3311.
            if (!string.IsNullOrEmpty(txtTk_co.Text))
                expr += " and ma_nx like " + ConvertDataToSql(txtTk_co.Text.Trim().Replace("'", "''") + "%", typeof(string));
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
                expr += " and ma_qs LIKE '" + txtMa_qs.Text.Trim().Replace("'", "''") + "%'";
            if (txtStatus.Value != null && !string.IsNullOrEmpty(txtStatus.Value.ToString().Trim()))
                expr += " and status = '" + txtStatus.Value.ToString().Trim().Replace("'", "''") + "'";
            // Mode "1" restricts to user_id0 and mode "2" to user_id, both compared with the
            // current user id. Any other value adds no user condition.
            switch (txtLocNSD.Text.Trim())
            {
                case "1":
                    expr += " and user_id0 = " + DalnoLio.Sys.User.M_User_Id.ToString();
                    break;
                case "2":
                    expr += " and user_id = " + DalnoLio.Sys.User.M_User_Id.ToString();
                    break;
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                expr += " and ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            // Without View permission on this menu, results are limited to rows whose user_id0 is
            // the first row of UserInfo.
            if (!SysFunc.CheckPermission(ActionTask.View, StartupBase.Menu_Id))
                expr += " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();

            // arrStrFilter is filled by GridSearch._GenerateSQLString, which the OK handler calls
            // before building these expressions. Slot 0 goes to this expression, and slots 1 and 2
            // go to the two methods below.
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) expr += " and " + GridSearch.arrStrFilter[0];
            return expr;
        }
        /// <summary>
        /// Returns "1=1" alone when GridSearch produced no condition for slot 1.
        /// </summary>
        private string GetCtFilterExpr()
        {
            string expr = "1=1";
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[1])) expr += " and " + GridSearch.arrStrFilter[1];
            return expr;
        }
        /// <summary>
        /// Same pattern as the method above, but for GridSearch slot 2.
        /// </summary>
        private string GetCtgtFilterExpr()
        {
            string expr = "1=1";
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[2])) expr += " and " + GridSearch.arrStrFilter[2];
            return expr;
        }
        #endregion

        #region ConvertDataToSql
        //biến đổi dữ liệu thành string để gán cho expression
        public string ConvertDataToSql(object value, Type ValueType)
        {
            // Every branch wraps the result in single quotes. A DateTime becomes its eight-digit
            // yyyyMMdd form, and any other type uses its default ToString, so 5 becomes '5'.
            string _value = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    _value = string.Format("'{0}'", (value as string).Replace("'", "'"));
                    break;
                case "System.DateTime":
                    _value = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    _value = string.Format("'{0}'", value);
                    break;
            }
            return _value;
        }
        #endregion

        #region ConfirmGridView
        /// <summary>
        /// Any exception in the search, browse or copy steps is logged through ErrorLog, and the
        /// dialog stays open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // When focus is still in an auto-complete box, its lost-focus check runs first so
                // a half-typed code is validated. If that check fails, nothing else runs.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox atb = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                    if (!atb.CheckLostFocus()) return;
                }

                if (IsHopLe())
                {
                    // The dates are saved before the query runs, so they become the defaults the
                    // next time this dialog loads.
                    StartupBase.SysObj.SetSysvar("M_ngay_ct1", txtNgay_ct1.dValue);
                    StartupBase.SysObj.SetSysvar("M_ngay_ct2", txtNgay_ct2.dValue);
                    bool status = false;
                    GridSearch._GenerateSQLString();
                    GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = GetCtFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@GtFilter"].Value = GetCtgtFilterExpr();
                    // The three filter parameters take the expressions built above, and @sl_ct is
                    // always sent as -1.
                    StartUp.TransFilterCmd.Parameters["@sl_ct"].Value = -1;

                    DataSet dsTimKiem = DataProvider.FillCommand(StartUp.TransFilterCmd);

                    int record_count = 0;
                    // Sum over decimal? skips nulls and gives 0 for an empty table, so .Value does
                    // not fail here. The t_tt total is formatted with M_IP_TIEN and the t_tt_nt
                    // total with M_IP_TIEN_NT.
                    decimal _tong_nt = dsTimKiem.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tt")).Sum().Value;
                    string tong_nt = _tong_nt.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
                    decimal _tong = dsTimKiem.Tables[0].AsEnumerable().Select(p => p.Field<decimal?>("t_tt_nt")).Sum().Value;
                    string tong = _tong.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());

                    record_count = dsTimKiem.Tables[0].Rows.Count;
                    if (record_count > 0)
                    {
                        status = true;
                        // The message shows the t_tt_nt total first, then the t_tt total.
                        ExMessageBox.Show(480, "Có [" + record_count.ToString() + "] chứng từ. Tổng phát sinh  [" + tong + "] / [" + tong_nt + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                        ExMessageBox.Show(485, "Không có chứng từ nào như vậy! ", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    if (status)
                    {
                        string _vbrownse, _ebrownse;
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            // The browse setting holds two parts separated by '|', and both are
                            // passed to FormView. A setting without '|' makes index 1 throw, and
                            // the catch block handles that.
                            _vbrownse = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split(new Char[] { '|' })[0];
                            _ebrownse = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split(new Char[] { '|' })[1];
                        }
                        else
                        {
                            _vbrownse = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split(new Char[] { '|' })[0];
                            _ebrownse = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split(new Char[] { '|' })[1];
                        }
                        FormView bxlRef = new FormView(dsTimKiem.Tables[0].DefaultView, dsTimKiem.Tables[1].DefaultView,
                             _vbrownse, _ebrownse,
                            "stt_rec", 1);
                        FreeCodeFieldLib.InitFreeCodeField(bxlRef.frmBrw.oBrowseCt, StartupBase.Ma_ct, 1);
                        bxlRef.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() + ". Kỳ " + txtNgay_ct1.Text + " - " + txtNgay_ct2.Text : StartUpTrans.CommandInfo["bar2"].ToString() + ". Period " + txtNgay_ct1.Text + " - " + txtNgay_ct2.Text);
                        bxlRef.frmBrw.LanguageID = "APCTPN2_5";
                        bxlRef.ListFieldSum = "t_tt_nt;t_tt";
                        // If the user cancels the browse list, the method returns before DsTrans
                        // is changed and the dialog stays open.
                        if (!bxlRef.ShowDialog2()) return;

                        // Every table is first filtered to the stt_rec of the current first row of
                        // table 0, so table 0 must already hold at least one row.
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        int iREC = StartUpTrans.DsTrans.Tables[0].Rows.Count;
                        int iDET = StartUpTrans.DsTrans.Tables[1].Rows.Count;
                        int iDIM = StartUpTrans.DsTrans.Tables[2].Rows.Count;
                        // remove all row i table trans
                        for (int i = iREC - 1; i >= 1; i--)
                            StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(i);
                        for (int i = 0; i < iDET; i++)
                            StartUpTrans.DsTrans.Tables[1].Rows.RemoveAt(0);
                        for (int i = 0; i < iDIM; i++)
                            StartUpTrans.DsTrans.Tables[2].Rows.RemoveAt(0);

                        // Insert All Transaction To TableTrans
                        int iRec, iDet, iDim;
                        iRec = 0; iDet = 0; iDim = 0;
                        iRec = dsTimKiem.Tables[0].Rows.Count;
                        // Rows are added from ItemArray, so the column order of each result table
                        // must match the matching DsTrans table.
                        for (int i = 0; i < iRec; i++)
                            StartUpTrans.DsTrans.Tables[0].Rows.Add(dsTimKiem.Tables[0].Rows[i].ItemArray);
                        iDet = dsTimKiem.Tables[1].Rows.Count;
                        for (int i = 0; i < iDet; i++)
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(dsTimKiem.Tables[1].Rows[i].ItemArray);
                        iDim = dsTimKiem.Tables[2].Rows.Count;
                        for (int i = 0; i < iDim; i++)
                            StartUpTrans.DsTrans.Tables[2].Rows.Add(dsTimKiem.Tables[2].Rows[i].ItemArray);
                        // Whichever voucher is active in the browse grid becomes the voucher
                        // shown: its stt_rec filters all three DsTrans tables, and
                        // CollectionVoucherForm.iRow receives its 1-based position.
                        if (bxlRef.DataGrid.ActiveRecord != null)
                        {
                            int iDr = (bxlRef.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                            // A DataItemIndex of -1 falls back to the first row of the grid's
                            // view.
                            if (iDr == -1) iDr = 0;
                            string stt_rec = (bxlRef.DataGrid.DataSource as DataView)[iDr]["stt_rec"].ToString();
                            CollectionVoucherForm.iRow = iDr + 1;
                            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        }

                        // The dialog closes here only after results were found and the browse list
                        // was confirmed. In every other case it stays open.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region        Is Hop le

        /// <summary>
        /// Runs three checks in order and stops at the first failure. Each failure shows its own
        /// message id and then focuses and selects the offending field.
        /// </summary>
        private bool IsHopLe()
        {
            //kiem tra hop le  ngay_ct1
            if (string.IsNullOrEmpty(txtNgay_ct1.Value.ToString()) || txtNgay_ct1.IsValueValid == false)
            {
                ExMessageBox.Show(490, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
                return false;
            }
            // kiem tra ngay_ct2 hop le
            else
                if (string.IsNullOrEmpty(txtNgay_ct2.Value.ToString()) || txtNgay_ct2.IsValueValid == false)
            {
                ExMessageBox.Show(495, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus(); txtNgay_ct2.SelectAll();
                return false;
            }
            else
                // kiem tra ngay_ct1 <= ngay_ct2
                if (txtNgay_ct1.dValue > txtNgay_ct2.dValue)
            {
                ExMessageBox.Show(500, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus(); txtNgay_ct1.SelectAll();
                return false;
            }
            return true;
        }
        #endregion

        #region LostFocus
        /// <summary>
        /// When the user-filter box is left empty, it gets the default from the voucher settings
        /// again, or 0 if that setting is DBNull.
        /// </summary>
        private void txtLocNSD_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtLocNSD.Text))
                this.txtLocNSD.Value = StartUpTrans.DmctInfo["m_loc_nsd"] == DBNull.Value ? 0 : StartUpTrans.DmctInfo["m_loc_nsd"];
        }
        /// <summary>
        /// These four handlers work the same way. An empty code clears its name label. A code with
        /// a lookup row shows the name in the current language. A code without a lookup row leaves
        /// the label unchanged.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMa_kh.Text.Trim()))
                lbltenkh.Text = "";
            else
                if (txtMa_kh.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V")) lbltenkh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                else lbltenkh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();
            }
        }
        private void txtTk_co_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtTk_co.Text.Trim()))
                lbltentk.Text = "";
            else
                if (txtTk_co.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V")) lbltentk.Text = txtTk_co.RowResult["ten_tk"].ToString();
                else lbltentk.Text = txtTk_co.RowResult["ten_tk2"].ToString();
            }
        }

        private void txtMaDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                lblTenDVCS.Text = "";
            else
                if (txtMaDVCS.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V")) lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
                else lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                lbltenqs.Text = "";
            else
                if (txtMa_qs.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V")) lbltenqs.Text = txtMa_qs.RowResult["ten_qs"].ToString();
                else lbltenqs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();
            }
        }
        #endregion

    }
}
