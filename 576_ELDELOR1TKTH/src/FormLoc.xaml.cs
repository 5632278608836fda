/*
 * Runs a WPF filter dialog for a voucher report, keeping its choices in static StartUp members
 * between uses. On load it fills the account boxes from StartUp, then queues a background step
 * that seeds the tk_ck, tk_hbtl and tk_gg rows of the advanced search grid with saved values. On
 * OK, CheckValid runs first, and GetFilter then builds an SQL condition fragment. GetFilter also
 * moves those three grid rows into StartUp.tk_adv1, taking defaults from the command parameter
 * when they are blank. The form then writes the entered values to StartUp, hides itself and calls
 * StartUp.CallGridVouchers; closing the form ends the application.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.Editors;

namespace ELDELOR1TK_TH
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Each account-list dialog is created anew on every button click; its Closed handler
        /// copies the chosen accounts back.
        /// </summary>
        DanhSachTk oDsTk_du;
        DanhSachTk oDsTk_ltdu;
        DanhSachTk oDsTk_duthue;
        /// <summary>
        /// Passed to StartUp.CallGridVouchers on every OK; nothing in this class changes it from
        /// true.
        /// </summary>
        public bool isFirstLoad = true;
        public FormLoc()
        {
            InitializeComponent();
            // The shared system object set here is handed to the lookup controls and the search
            // grid in the Loaded handler.
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            txtLoaiBK.Focus();
        }
        #region Loaded Event

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            var tabstyle = FindResource("TabGroupBoxStyle");


            // Shows the values saved in StartUp, so reopening the form repeats the last choices
            // that btnNhan_Click wrote back.
            this.txtTk.Text = StartUp._TK;
            this.txtTk_thue.Text = StartUp._TK_THUE;
            this.txtTk_gv.Text = StartUp.Tk_gv;
            this.txtMaKhach.SysObj = this.BindingSysObj;
            this.txtTk.SysObj = this.BindingSysObj;
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            LorlaNor.SysFunc.LoadIcon(this);
            this.txtMaKhach.SearchInit();
            this.txtTk.SearchInit();
            this.txtTk_gv.SearchInit();
            this.txtTk_thue.SearchInit();
            // Picks ten_kh when the language flag M_LAN is "V" and ten_kh2 otherwise; the label is
            // blank when the lookup found no row.
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            lblTenTk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            lblTenTk_gv.Text = txtTk_gv.RowResult == null ? "" : txtTk_gv.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            lblTenTk_thue.Text = txtTk_thue.RowResult == null ? "" : txtTk_thue.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            // Queued at Background priority, so it runs after pending higher-priority dispatcher
            // work; if the grid still has no DataSource then, no row is seeded.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (GridSearch.GrdSearch == null || GridSearch.GrdSearch.DataSource == null)
                {
                    return;
                }
                // Rows are matched by trimmed column_id, and the saved account goes into giatri1;
                // a missing row is simply skipped.
                var dv = GridSearch.GrdSearch.DataSource as DataView;
                DataRowView row = dv.Cast<DataRowView>()
                         .FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_ck");
                if (row != null)
                {
                    row["giatri1"] = StartUp.Tk_ck;
                }
                DataRowView row2 = dv.Cast<DataRowView>()
                         .FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_hbtl");
                if (row2 != null)
                {
                    row2["giatri1"] = StartUp.Tk_tl;
                }
                DataRowView row3 = dv.Cast<DataRowView>()
                        .FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_gg");
                if (row3 != null)
                {
                    row3["giatri1"] = StartUp.Tk_gg;
                }
                // Accepting changes makes the seeded values the table's baseline instead of
                // pending edits.
                dv.Table.AcceptChanges();

            }), System.Windows.Threading.DispatcherPriority.Background);

        }
        #endregion

        /// <summary>
        /// Closing raises TransactionFrm_Closed, which shuts the application down.
        /// </summary>
        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // When validation fails, nothing is saved to StartUp and the form stays open.
            if (CheckValid())
            {
                // GetFilter runs before the StartUp fields below are set; it also writes Tk_ck,
                // Tk_tl, Tk_gg and tbfilter itself.
                string sFilter = GetFilter();
                StartUp._TK = txtTk.Text;
                StartUp.Tk_gv = txtTk_gv.Text;
                StartUp._TK_THUE = txtTk_thue.Text;
                // Both conversions need integer text; the LostFocus handlers put 1 into txtNoCo
                // and "1" into txtLoaiBK when they are left empty.
                StartUp._NO_CO = Convert.ToInt16(txtNoCo.Value);
                StartUp._CHI_TIET = Convert.ToInt16(txtLoaiBK.Text);
                StartUp.tbInfo.TableName = "tbInfo";
                // Columns are added only when missing, so repeated OK clicks reuse the same
                // schema; any exception here is ignored.
                try
                {
                    if (!StartUp.tbInfo.Columns.Contains("tu_ngay"))
                    {
                        StartUp.tbInfo.Columns.Add("tu_ngay", typeof(string));
                    }
                    if (!StartUp.tbInfo.Columns.Contains("den_ngay"))
                    {
                        StartUp.tbInfo.Columns.Add("den_ngay", typeof(string));
                    }
                }
                catch (Exception ex)
                {

                }

                // tbInfo is left with exactly one row: the start and end dates as
                // day-month-four-digit-year strings.
                StartUp.tbInfo.Rows.Clear();
                StartUp.tbInfo.Rows.Add(Convert.ToDateTime(TxtStartDateTime.Value).ToString("dd-MM-yyyy"), Convert.ToDateTime(TxtEndDateTime.Value).ToString("dd-MM-yyyy"));
                // The form is hidden rather than closed, because closing would shut the
                // application down through the Closed handler.
                this.Hide();
                // The selected cbMauBaoCao2 value is passed as a 16-bit integer.
                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, sFilter, Convert.ToInt16(cbMauBaoCao2.Value.ToString()));
            }
        }
        #region Check valid
        /// <summary>
        /// Checks run in order and each runs only while valid is still true, so just the first
        /// failure is reported and focused.
        /// </summary>
        private bool CheckValid()
        {
            bool valid = true;
            if (valid)
            {
                if (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == "")
                {
                    ExMessageBox.Show(50, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    valid = false;
                    TxtStartDateTime.Focus();
                }
            }
            if (valid && !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            if (valid)
            {
                if (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == "")
                {
                    ExMessageBox.Show(65, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    valid = false;
                    TxtEndDateTime.Focus();
                }
            }
            if (valid && !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(70, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
            }

            // Reached only when both dates are present and valid; a start later than the end is
            // rejected, while equal dates pass.
            if (valid && (((DateTime)TxtStartDateTime.Value) > (DateTime)TxtEndDateTime.Value))
            {
                ExMessageBox.Show(75, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            // A false result from CheckLostFocus rejects the entry and moves focus back to that
            // lookup.
            if (valid && !this.txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, JalroTra.StartupBase.SysObj, "Mã khách không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.txtMaKhach.IsFocus = true;
            }

            if (valid && !this.txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(85, JalroTra.StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.txtTk.IsFocus = true;
            }
            return valid;
        }
        #endregion
        /// <summary>
        /// Get string of filter
        /// </summary>
        public string GetFilter()
        {
            // Document numbers are left-padded with spaces to the database field width; with a
            // width of 5, "12" becomes three spaces followed by "12".
            int so_ct_length = BindingSysObj.GetDatabaseFieldLength("so_ct");
            string sFilter = " and 1=1 ";

            if (!String.IsNullOrEmpty(txtSoCtBatDau.Text))
            {
                // Single quotes are doubled after padding, so the text stays inside the SQL string
                // literal.
                sFilter = sFilter + " and so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            }
            if (!String.IsNullOrEmpty(txtSoCtKetThuc.Text))
            {
                sFilter = sFilter + " and so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            }
            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // Prefix match: an entry of "A" selects every unit code beginning with A.
                sFilter = sFilter + " and ma_dvcs Like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            }
            // Parts 3, 4 and 5 of the ';'-separated parameter supply the defaults for tk_hbtl,
            // tk_ck and tk_gg when their grid value is blank.
            string[] s = StartUp.CommandInfo["parameter"].ToString().Split(';');

            var gridview = GridSearch.GrdSearch.DataSource as DataView;
            // The snapshot is taken before the special rows are removed, so tbfilter still
            // contains them.
            StartUp.tbfilter = gridview.ToTable();

            // Each special row follows the same steps: its value or default goes to StartUp, a
            // copy replaces or joins the matching row in tk_adv1, and the grid row is deleted.
            DataRowView row = gridview.Cast<DataRowView>()
                         .FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_ck");
            if (row != null)
            {
                if (row["giatri1"].ToString().Trim() != "")
                {
                    StartUp.Tk_ck = row["giatri1"].ToString();
                }
                else
                {
                    StartUp.Tk_ck = s[4];
                }
                DataRow row1 = StartUp.tk_adv1.Cast<DataRow>()
                .FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_ck");
                if (row1 != null)
                {
                    // The cloned ItemArray gives the tk_adv1 row its own copy of the values.
                    row1.ItemArray = row.Row.ItemArray.Clone() as object[];
                }
                else
                {
                    // NewRow from the grid's table gives a detached row with the same columns,
                    // which is then filled and stored only in tk_adv1.
                    DataRow row2 = gridview.Table.NewRow();
                    row2.ItemArray = row.Row.ItemArray.Clone() as object[];
                    StartUp.tk_adv1.Add(row2);
                }
                row.Delete();
            }
            DataRowView row3 = gridview.Cast<DataRowView>()
                     .FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_hbtl");
            if (row3 != null)
            {
                if (row3["giatri1"].ToString().Trim() != "")
                {
                    StartUp.Tk_tl = row3["giatri1"].ToString();
                }
                else
                {
                    StartUp.Tk_tl = s[3];
                }
                DataRow row5 = StartUp.tk_adv1.Cast<DataRow>()
                .FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_hbtl");
                if (row5 != null)
                {
                    row5.ItemArray = row3.Row.ItemArray.Clone() as object[];
                }
                else
                {
                    DataRow row6 = gridview.Table.NewRow();
                    row6.ItemArray = row3.Row.ItemArray.Clone() as object[];
                    StartUp.tk_adv1.Add(row6);
                }
                row3.Delete();
            }
            DataRowView row4 = gridview.Cast<DataRowView>()
                     .FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_gg");
            if (row4 != null)
            {
                if (row4["giatri1"].ToString().Trim() != "")
                {
                    StartUp.Tk_gg = row4["giatri1"].ToString();
                }
                else
                {
                    StartUp.Tk_gg = s[5];
                }
                DataRow row7 = StartUp.tk_adv1.Cast<DataRow>()
                    .FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_gg");
                if (row7 != null)
                {
                    row7.ItemArray = row4.Row.ItemArray.Clone() as object[];
                }
                else
                {
                    DataRow row8 = gridview.Table.NewRow();
                    row8.ItemArray = row4.Row.ItemArray.Clone() as object[];
                    StartUp.tk_adv1.Add(row8);
                }
                row4.Delete();
            }
            // Commits the deletions, so the special rows are gone from the grid table before
            // _GenerateSQLString runs.
            gridview.Table.AcceptChanges();
            GridSearch._GenerateSQLString();
            // Only the first entry of arrStrFilter is used, and only when it is non-empty.
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                sFilter = sFilter + " and " + GridSearch.arrStrFilter[0];
            }
            return sFilter;
        }
        /// <summary>
        /// Formats a value as a quoted SQL literal: strings get doubled quotes (it's becomes
        /// 'it''s'), DateTime becomes 'yyyyMMdd', and any other type uses its ToString inside
        /// quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string retValue = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    retValue = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;

                case "System.DateTime":
                    retValue = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;

                default:
                    retValue = string.Format("'{0}'", value);
                    break;
            }
            return retValue;
        }

        /// <summary>
        /// Uses the same language rule as the Loaded handler to refresh the customer name.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null)
                lblTenKhach.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            else
                lblTenKhach.Text = "";
        }

        /// <summary>
        /// Escape closes the form, which also ends the application.
        /// </summary>
        private void TransactionFrm_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
        }

        /// <summary>
        /// Ending the application here means the form is the application's main window; the OK path
        /// hides it instead.
        /// </summary>
        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Keeps txtNoCo numeric so that Convert.ToInt16 in btnNhan_Click receives a value.
        /// </summary>
        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txtNoCo.Text))
            {
                txtNoCo.Value = 1;
            }
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenTk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        /// <summary>
        /// The dialog opens with the current text as its account list; ShowDialog blocks until it
        /// closes.
        /// </summary>
        private void btndstk_du_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_du = new DanhSachTk();
            oDsTk_du.strAccounts = txtTk_du.Text.Trim();
            oDsTk_du.Closed += new EventHandler(oDsTk_du_Closed);
            oDsTk_du.ShowDialog();
        }

        /// <summary>
        /// The selection reaches StartUp._TK_DU at once, even if the form is later cancelled.
        /// </summary>
        private void oDsTk_du_Closed(object sender, EventArgs e)
        {
            txtTk_du.Text = (sender as DanhSachTk).strAccounts;
            StartUp._TK_DU = (sender as DanhSachTk).strAccounts;
        }

        /// <summary>
        /// Uses the same pattern as btndstk_du_Click, for the txtTk_ltdu list.
        /// </summary>
        private void btndstk_ltdu_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_ltdu = new DanhSachTk();
            oDsTk_ltdu.strAccounts = txtTk_ltdu.Text.Trim();
            oDsTk_ltdu.Closed += new EventHandler(oDsTk_ltdu_Closed);
            oDsTk_ltdu.ShowDialog();

        }

        private void oDsTk_ltdu_Closed(object sender, EventArgs e)
        {
            // Like the other Closed handlers, it writes the selection to the text box and to
            // StartUp._TK_LTDU.
            txtTk_ltdu.Text = (sender as DanhSachTk).strAccounts;
            StartUp._TK_LTDU = (sender as DanhSachTk).strAccounts;
        }

        private void txtTk_gv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenTk_gv.Text = txtTk_gv.RowResult == null ? "" : txtTk_gv.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtTk_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenTk_thue.Text = txtTk_thue.RowResult == null ? "" : txtTk_thue.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        /// <summary>
        /// Uses the same pattern as btndstk_du_Click, for the txtTk_duthue list.
        /// </summary>
        private void btndstk_duthue_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_duthue = new DanhSachTk();
            oDsTk_duthue.strAccounts = txtTk_duthue.Text.Trim();
            oDsTk_duthue.Closed += new EventHandler(oDsTk_duthue_Closed);
            oDsTk_duthue.ShowDialog();
        }

        private void oDsTk_duthue_Closed(object sender, EventArgs e)
        {
            txtTk_duthue.Text = (sender as DanhSachTk).strAccounts;
            // The selection is stored in StartUp._TK_DU_THUE without waiting for OK.
            StartUp._TK_DU_THUE = (sender as DanhSachTk).strAccounts;
        }

        /// <summary>
        /// An empty or whitespace entry becomes "1", so Convert.ToInt16 in btnNhan_Click receives a
        /// number.
        /// </summary>
        private void txtLoaiBK_LostFocus(object sender, RoutedEventArgs e)
        {
        
            if (string.IsNullOrEmpty(txtLoaiBK.Text.Trim().ToString()))
            {
                    txtLoaiBK.Text = "1";

            }
           
        }

        /// <summary>
        /// Runs on both hiding and showing, so focus returns to txtLoaiBK whenever the form
        /// reappears.
        /// </summary>
        private void TransactionFrm_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            txtLoaiBK.Focus();
        }
    }
}
