/*
 * Collects the report's filter settings: start date, period type and count, accounts, customer,
 * unit and extra grid conditions. On confirm it passes them to the main report through StartUp's
 * static fields and the tbInfo table. The load handler fills controls from StartUp. It then seeds
 * special account rows in the search grid after layout has run. GetFilter reads those rows back
 * and removes them before the grid builds its SQL condition. The form hides rather than closes
 * after confirming, because closing it shuts the whole application down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using System.Data;
using LorlaNor;
using System.Windows.Interop;

namespace ELDELOR1TK_TG
{
    public partial class FormLoc : SmReport.FormFilter
    {
        public DateTime startDate;
        public DateTime endDate;
        /// <summary>
        /// Number of periods to report, read from txtKy_bc on confirm; together with kieu_bc it
        /// decides how far endDate lies past startDate.
        /// </summary>
        public int so_ky_bc;
        /// <summary>
        /// Period type, 1 to 6 by the switch in btnNhan_Click; the load handler maps it to the
        /// combo index kieu_bc - 1, so the default 3 selects index 2.
        /// </summary>
        public short kieu_bc { get; set; }
        public bool isFirstLoad = true;
        /// <summary>
        /// Account-list dialogs, one per related-account text box; each button click replaces the
        /// field with a new dialog instance.
        /// </summary>
        DanhSachTk oDsTk_du = null;
        DanhSachTk oDsTk_duthue = null;
        DanhSachTk oDsTk_duck = null;
        DanhSachTk oDsTk_ltdu = null;

        public FormLoc()
        {
            // Set before InitializeComponent so the value already exists when the Loaded handler
            // selects the combo item from it.
            kieu_bc = 3;
            InitializeComponent();


            // Controls in the Loaded handler get this object as their SysObj before their
            // SearchInit calls.
            this.BindingSysObj = StartupBase.SysObj;
            cboKieu_bc.Focus();
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            cboKieu_bc.SelectedIndex = kieu_bc - 1;

            Object resource = this.FindResource("TabGroupBoxStyle");
            DateTime t = System.DateTime.Now;
            // Initial values come from StartUp's static fields, which btnNhan_Click and the dialog
            // handlers write back, so settings carry over between runs of the filter.
            txtTk.Text = StartUp._TK;
            txtNoCo.Value = StartUp._NO_CO;
            txtTk_gv.Text = StartUp.Tk_gv;
            //// tk_thue text ================
            txtTk_thue.Text = StartUp.Tk_thue_gg; 

            // SysObj must be assigned before SearchInit below, which runs the lookups for these
            // controls.
            txtMaKhach.SysObj = BindingSysObj;
            txtTk.SysObj = BindingSysObj;

            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            SysFunc.LoadIcon(this);

            txtMaKhach.SearchInit();
            txtTk.SearchInit();
            // Check tai khoan gia von hang ban
            if (!String.IsNullOrEmpty(txtTk_gv.Text))
            {
                txtTk_gv.SearchInit();
                txtTk_gv_PreviewLostFocus(null, null);
            }
            if (!String.IsNullOrEmpty(txtTk_thue.Text))
            {
                txtTk_thue.SearchInit();
                txtTk_thue_PreviewLostFocus(null, null);
            }

            // Chooses the customer-name column by language: "ten_kh" when M_LAN is "V", otherwise
            // "ten_kh2"; with no lookup row the label is empty.
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            lblTenTk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();

            // Queued at Background priority, so it runs after higher-priority dispatcher work; the
            // null checks return quietly if the grid has no data view by then.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {

                if (GridSearch.GrdSearch == null || GridSearch.GrdSearch.DataSource == null) return;
                DataView dv = GridSearch.GrdSearch.DataSource as DataView;

                // Each special account row is matched on its trimmed column_id, and its giatri1 is
                // seeded from StartUp; rows that are absent are skipped.
                DataRowView dr = dv.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_ck");
                if (dr != null)
                {
                    dr["giatri1"] = StartUp.Tk_ck;
                }
                DataRowView dre = dv.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_hbtl");
                if (dre != null)
                {
                    dre["giatri1"] = StartUp.Tk_tl;
                }
                DataRowView dm = dv.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_thue_tl");
                if (dm != null)
                {
                    dm["giatri1"] = StartUp.Tk_thue_tl;
                }
                DataRowView dt = dv.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_gg");
                if (dt != null)
                {
                    dt["giatri1"] = StartUp.Tk_gg;
                }
                DataRowView dtt = dv.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_thue_gg");
                if (dtt != null)
                {
                    dtt["giatri1"] = StartUp.Tk_thue_gg;
                }
                // Committing the seeded values marks them as unchanged rows of the table.
                dv.Table.AcceptChanges();
                // Raises a Click event on the period combo after the grid has been seeded.
                cboKieu_bc.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, cboKieu_bc));
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();      
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // GetFilter must run before the StartUp account fields below are used, because it is
            // what copies the special grid rows into StartUp and deletes them.
            if (CheckValid())
            {
                string sqlFilter = GetFilter();
                StartUp._TK = txtTk.Text;
                StartUp._TK_THUE = txtTk_thue.Text;
                //Sogia ky bao cao
                so_ky_bc = (int)txtKy_bc.nValue;
                StartUp._NO_CO = Convert.ToInt16(txtNoCo.Value);
                startDate = txtNgay_ct0.dValue;
                    // endDate is the last day covered, one day before the start of the period
                    // after the last one. Example: type 3 (month) with 3 periods starting on the
                    // first of a month ends on the last day of the third month. Type 1 with 3
                    // periods ends 2 days after the start. Type 2 with 2 periods ends 13 days
                    // after the start. Any value outside 1 to 5 is treated as years.
                    switch (kieu_bc)
                    {

                        case 1: // Ngay
                            endDate = startDate.AddDays(so_ky_bc - 1);
                            break;
                        case 2: // Tuan
                            endDate = startDate.AddDays(so_ky_bc * 7).AddDays(-1);
                            break;
                        case 3: // Thang
                            endDate = startDate.AddMonths(so_ky_bc).AddDays(-1);
                            break;
                        case 4: // Quy
                            endDate = startDate.AddMonths(so_ky_bc * 3).AddDays(-1);
                            break;
                        case 5: // Nua nam
                            endDate = startDate.AddMonths(so_ky_bc * 6).AddDays(-1);
                            break;
                        default: // Nam
                            endDate = startDate.AddYears(so_ky_bc).AddDays(-1);
                            break;
                    }
                    //truyen thong so ve main
                    StartUp.tbInfo.TableName = "tbInfo";
                    // Columns are added only when missing, so confirming again on the same shared
                    // table does not add a duplicate column.
                    if (!StartUp.tbInfo.Columns.Contains("tu_ngay")) StartUp.tbInfo.Columns.Add("tu_ngay", typeof(string));
                    if (!StartUp.tbInfo.Columns.Contains("den_ngay")) StartUp.tbInfo.Columns.Add("den_ngay", typeof(string));
                    if (!StartUp.tbInfo.Columns.Contains("kieu_bc")) StartUp.tbInfo.Columns.Add("kieu_bc", typeof(Int16));
                    // Clearing first keeps tbInfo at a single row; the DateTime values are stored
                    // into the string columns tu_ngay and den_ngay.
                    StartUp.tbInfo.Rows.Clear();
                    StartUp.tbInfo.Rows.Add(startDate, endDate, kieu_bc);
                    
                    // Hide instead of Close, since the Closed handler ends the application; the
                    // main report can show this form again, and IsVisibleChanged then refocuses
                    // the period combo.
                    this.Hide();
                    StartUp.CallGridVouchers(isFirstLoad, startDate, sqlFilter, Convert.ToInt16(cbMauBaoCao2.Value));
                    
            }
        }
        /// <summary>
        /// Checks run in order and stop at the first failure: date first with an early return, then
        /// customer, then account as an else-if. Only one message is shown, and focus moves to the
        /// failing field.
        /// </summary>
        private bool CheckValid()
        {
            bool valid = true;
            if (!txtNgay_ct0.IsValueValid || (txtNgay_ct0.Value == null) || txtNgay_ct0.Value == DBNull.Value)
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct0.Focus();
                return false;
            }
                if (valid && !txtMaKhach.CheckLostFocus())
                {
                ExMessageBox.Show(80, StartupBase.SysObj, "Mã khách không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtMaKhach.IsFocus = true;
            }
            else if (valid && !txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtTk.IsFocus = true;
            }

            return valid;
        }

        public string GetFilter()
        {
            int fieldlength = BindingSysObj.GetDatabaseFieldLength("so_ct");

            // Starts with an always-true condition, so each later clause can be appended with a
            // leading " and " whether or not earlier ones exist.
            string sqlWhere2 = " and 1=1 ";
            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // Unit code is matched as a prefix with LIKE, and single quotes in the text are
                // doubled.
                sqlWhere2 = sqlWhere2 + " and ma_dvcs Like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            }

            DataView searchResult = (GridSearch.GrdSearch.DataSource as DataView);
            // The copy is taken before any special rows are deleted, so StartUp.tbfilter still
            // holds every grid row along with the view's current RowFilter.
            StartUp.tbfilter = searchResult.Table.Copy();
            StartUp.tbfilter.DefaultView.RowFilter = searchResult.RowFilter;
            
            // Each special account row is read into a StartUp field and then deleted, so the
            // grid's SQL generation below does not see it. Both tk_hbtl and tk_du_hbtl write
            // Tk_tl, so if both exist the tk_du_hbtl value is kept.
            DataRowView tl = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_hbtl");
            if (tl != null)
            {
                StartUp.Tk_tl = tl["giatri1"].ToString();
                tl.Delete();
            }
            DataRowView tlc = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_du_hbtl");
            if (tlc != null)
            {
                StartUp.Tk_tl = tlc["giatri1"].ToString();
                tlc.Delete();
            }
            DataRowView ck = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_ck");
            if (ck != null)
            {
                StartUp.Tk_ck = ck["giatri1"].ToString();
                ck.Delete();
            }
            DataRowView ckt = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_cktl");
            if (ckt != null)
            {
                StartUp.Tk_cktl = ckt["giatri1"].ToString();
                ckt.Delete();
            }
            DataRowView ckr = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_du_cktl");
            if (ckr != null)
            {
                StartUp.Tk_du_cktl = ckr["giatri1"].ToString();
                ckr.Delete();
            }
            DataRowView tlr = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_thue_tl");
            if (tlr != null)
            {
                StartUp.Tk_thue_tl = tlr["giatri1"].ToString();
                tlr.Delete();
            }
            DataRowView thue_tl = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_du_thue_tl");
            if (thue_tl != null)
            {
                StartUp.Tk_du_thue_tl = thue_tl["giatri1"].ToString();
                thue_tl.Delete();
            }

            DataRowView gg = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_gg");
            if (gg != null)
            {
                StartUp.Tk_gg = gg["giatri1"].ToString();
                gg.Delete();
            }
            DataRowView gg_tk_du = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_du_gg");
            if (gg_tk_du != null)
            {
                StartUp.Tk_du_gg = gg_tk_du["giatri1"].ToString();
                gg_tk_du.Delete();
            }
            DataRowView ggThue = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_thue_gg");
            if (ggThue != null)
            {
                StartUp.Tk_thue_gg = ggThue["giatri1"].ToString();
                ggThue.Delete();
            }
            DataRowView ggThue_tk = searchResult.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_du_thue_gg");
            if (ggThue_tk != null)
            {
                StartUp.Tk_du_thue_gg = ggThue_tk["giatri1"].ToString();
                ggThue_tk.Delete();
            }
            // The cost account comes from its own text box rather than the grid.
            StartUp.Tk_gv = txtTk_gv.Text;

            // Commits the deletions so the removed rows are gone from the table before the grid
            // builds its SQL.
            searchResult.Table.AcceptChanges();
            // Reset to null so that a result left over from an earlier call cannot be appended;
            // only the first element of the new result is used, and only when it is not empty.
            GridSearch.arrStrFilter = null;
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    sqlWhere2 = sqlWhere2 + " and " + GridSearch.arrStrFilter[0];
                }
            }
            return sqlWhere2;
        }

        /// <summary>
        /// Returns a quoted SQL literal. Strings have their single quotes doubled, DateTime values
        /// are written as yyyyMMdd, and any other type uses its default ToString, still inside
        /// quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string retval = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    retval = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    retval = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    retval = string.Format("'{0}'", value);
                    break;
            }
            return retval;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        /// <summary>
        /// Closing this form by Cancel, Escape or the window button shuts down the whole
        /// application.
        /// </summary>
        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty debit/credit field falls back to 1 when the field loses focus.
            if (String.IsNullOrEmpty(txtNoCo.Text))
                txtNoCo.Value = 1;
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenTk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();

        }

        private void btndstk_du_Click(object sender, RoutedEventArgs e)
        {
            // A new dialog is created on each click and starts from the current text. Its Closed
            // handler writes the chosen list back to both the text box and StartUp._TK_DU, however
            // the dialog was closed.
            oDsTk_du = new DanhSachTk();
            oDsTk_du.strAccounts = txtTk_du.Text.Trim();
            oDsTk_du.Closed += new EventHandler(oDsTk_du_Closed);
            oDsTk_du.ShowDialog();
        }

        private void oDsTk_du_Closed(object sender, EventArgs e)
        {
            txtTk_du.Text = oDsTk_du.strAccounts;
            StartUp._TK_DU = oDsTk_du.strAccounts;
        }

        private void txtKy_bc_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtKy_bc.SelectAll();
        }

        private void cboKieu_bc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.txtKy_bc == null)
            {
            }
        }

        private void btndstk_duthue_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the related-account dialog, with the result going to txtTk_duthue
            // and StartUp._TK_DU_THUE.
            oDsTk_duthue = new DanhSachTk();
            oDsTk_duthue.strAccounts = txtTk_duthue.Text.Trim();
            oDsTk_duthue.Closed += new EventHandler(oDsTk_duthue_Closed);
            oDsTk_duthue.ShowDialog();
        }

        private void oDsTk_duthue_Closed(object sender, EventArgs e)
        {
            txtTk_duthue.Text = oDsTk_duthue.strAccounts;
            StartUp._TK_DU_THUE = oDsTk_duthue.strAccounts;


        }

        private void txtTk_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenTk_thue.Text = txtTk_thue.RowResult == null ? "" : txtTk_thue.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();

        }

        private void btndstk_duck_Click(object sender, RoutedEventArgs e)
        {
            // Same dialog pattern; the chosen list goes to txtTk_duck and StartUp._TK_DU_CK.
            oDsTk_duck = new DanhSachTk();
            oDsTk_duck.strAccounts = txtTk_duck.Text.Trim();
            oDsTk_duck.Closed += new EventHandler(oDsTk_duck_Closed);
            oDsTk_duck.ShowDialog();
        }

        private void oDsTk_duck_Closed(object sender, EventArgs e)
        {
            txtTk_duck.Text = oDsTk_duck.strAccounts;
            StartUp._TK_DU_CK = oDsTk_duck.strAccounts;
        }

        private void txtTk_ck_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenTk_ck.Text = txtTk_ck.RowResult == null ? "" : txtTk_ck.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void btndstk_ltdu_Click(object sender, RoutedEventArgs e)
        {
            // Same dialog pattern; the chosen list goes to txtTk_ltdu and StartUp._TK_LTDU.
            oDsTk_ltdu = new DanhSachTk();
            oDsTk_ltdu.strAccounts = txtTk_ltdu.Text.Trim();
            oDsTk_ltdu.Closed += new EventHandler(oDsTk_ltdu_Closed);
            oDsTk_ltdu.ShowDialog();
        }

        private void oDsTk_ltdu_Closed(object sender, EventArgs e)
        {
            txtTk_ltdu.Text = oDsTk_ltdu.strAccounts;
            StartUp._TK_LTDU = oDsTk_ltdu.strAccounts;
        }
       

        private void txtTk_gv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenTk_gv.Text = txtTk_gv.RowResult == null ? "" : txtTk_gv.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void TransactionFrm_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            cboKieu_bc.Focus();
        }

        private void txtKy_bc_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty period count or the literal text "0" resets to 3 periods; other text is
            // left as typed.
            if (String.IsNullOrEmpty(txtKy_bc.Text) || (txtKy_bc.Text == "0"))
            {
                txtKy_bc.Value = 3;
            } 
        }
    }
}
