/*
 * A report filter dialog that collects a date range, unit, customer and contract criteria, and
 * turns them into SQL WHERE fragments. OK validates the dates and sets the result that ShowDialog
 * returns. If isFirstLoad is false, OK also has XuLy rebuild its SQL and rerun before the dialog
 * hides. F3 opens a grid over the GLTCHD44 rows of dmmaubcct so debit and credit accounts can be
 * edited. The edits are saved back, and the three account summary boxes are refreshed from the
 * same table.
 */
using System;
using System.Data;
using System.Linq;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using DalnoLio;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Helpers;
using System.Windows.Controls;
using System.Windows;
using SmReport4;

namespace Gltchd44
{
    public partial class Gltchd44Loc : FormFilter
    {
        /// <summary>
        /// Set to true only by a successful OK, so closing the dialog any other way leaves
        /// ShowDialog returning false.
        /// </summary>
        bool bResult = false;
        /// <summary>
        /// While true, OK only validates and hides. Once the caller sets it to false, OK also
        /// regenerates the SQL and reruns the browse through XuLy.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Passing null makes UpdateDstk read the account rows from the database, so the summary
        /// boxes are filled before the form is shown.
        /// </summary>
        public Gltchd44Loc()
        {
            InitializeComponent();
            UpdateDstk(null);
        }

        /// <summary>
        /// Each read reruns the grid search SQL generation, so the value always reflects the
        /// current search grid. GetAdvFilter reads it twice, and so generates it twice.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();//update sWhere and arrFilter
                return GridSearch.arrStrFilter[0];
            }
        }

        private void Gltchd44Loc_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only a bare F3 opens the account editor; Shift+F3 or Ctrl+F3 does nothing here.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None && e.Key == System.Windows.Input.Key.F3)
                EditTk();
        }

        private void EditTk()
        {
            // Selects only rows with at least one non-blank account, which is the same condition
            // UpdateDstk uses when it loads on its own.
            string sql = "SELECT id,stt, field_name, loai, tk_du, tk,ghi_chu FROM dmmaubcct WHERE mau_bc = 'GLTCHD44' AND (RTRIM(tk) != '' or RTRIM(tk_du) != '') ORDER BY stt";
            DataSet ds = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand(sql));
            if (ds == null || ds.Tables.Count == 0)
                return;
            string showField = "stt:HR:45:H=Stt;field_name:H=Tên cột:100;ghi_chu:H=Diễn giải:225:E;tk:H=Tk nợ:100:E;tk_du:H=Tk có:100:E";
            if (DalnoLio.StartupBase.M_LAN != "V")
                showField = "stt:HR:45:H=No.;field_name:H=Name:100;ghi_chu:H=Description:225:E;tk:H=Debit account:100:E;tk_du:H=Credit acct.:100:E";
            FormBrowse oBrowse = new FormBrowse(ds.Tables[0].DefaultView, showField);
            oBrowse.DataGrid.RecordDeactivating += new EventHandler<RecordDeactivatingEventArgs>(DataGrid_RecordDeactivating);
            oBrowse.frmBrw.Title = "Sua tai khoan";
            oBrowse.AllowModifyVoucher = false;
            if (DalnoLio.StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = "Edit account";
            oBrowse.frmBrw.LanguageID = "Gltchd44Edit";
            oBrowse.ShowDialog();
            // Ends the pending cell edit and commits the active record after the dialog closes.
            // Without this, a value still being typed would not reach the DataTable that
            // UpdateData saves.
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            // Runs at background priority. Every row of the table is written back, not only the
            // changed ones, and then the summary boxes are rebuilt from the edited table without
            // querying again.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                UpdateData(ds.Tables[0]);
                UpdateDstk(ds.Tables[0]);
            }), System.Windows.Threading.DispatcherPriority.Background);

        }

        /// <summary>
        /// Builds a debit/credit label per row. For example, tk "131" with tk_du "511" gives "Nợ
        /// 131/Có 511", and tk "131" with a blank tk_du gives "Nợ 131". Only rows whose field name
        /// is DT, GT or Z_SP are shown, and a later row with the same name overwrites an earlier
        /// one.
        /// </summary>
        private void UpdateDstk(DataTable tbl)
        {
            if (tbl == null)
            {
                DataSet ds = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand("SELECT field_name, tk, tk_du FROM dmmaubcct WHERE mau_bc = 'GLTCHD44' AND (RTRIM(tk) != '' or RTRIM(tk_du) != '') ORDER BY stt"));
                // With no matching rows the method returns early and the text boxes keep their
                // current text.
                if (ds.Tables[0].Rows.Count == 0) return;
                tbl = ds.Tables[0];
            }
            foreach (DataRow row in tbl.Rows)
            {
                string field_name = row["field_name"].ToString().Trim().ToUpper();
                string tk = row["tk"].ToString().Trim();
                string tk_du = row["tk_du"].ToString().Trim();
                string s = "";
                if (tk == "" || tk_du == "")
                {
                    if (tk == "") s = string.Format("Có {0}", tk_du);
                    else s = string.Format("Nợ {0}", tk);
                }
                else
                    s = string.Format("Nợ {0}/Có {1}", tk, tk_du);
                switch (field_name)
                {
                    case "DT":
                        txtds_tk_dt.Text = s;
                        break;
                    case "GT":
                        txtds_tk_gt.Text = s;
                        break;
                    case "Z_SP":
                        txtds_tk_gv.Text = s;
                        break;
                }
            }
        }

        private void UpdateData(DataTable data)
        {
            // One UPDATE per row goes into a single batch. The {0} suffix is the row index, so row
            // 0 binds @tk0 and row 1 binds @tk1, and parameter names never collide.
            string sql = "UPDATE dmmaubcct SET ghi_chu = @ghi_chu{0}, tk = @tk{0}, tk_du=@tk_du{0} WHERE id = @id{0}\n";
            string s = "";
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            int i = 0;
            foreach (DataRow row in data.Rows)
            {
                s += string.Format(sql, i);
                cmd.Parameters.AddWithValue("@ghi_chu" + i, row["ghi_chu"].ToString());
                cmd.Parameters.AddWithValue("@tk" + i, row["tk"].ToString());
                cmd.Parameters.AddWithValue("@tk_du" + i, row["tk_du"].ToString());
                cmd.Parameters.AddWithValue("@id" + i, row["id"]);
                i++;
            }
            System.Diagnostics.Debug.WriteLine(s);
            cmd.CommandText = s;
            // An empty table leaves the batch empty, and no command is sent.
            if(s!="")Sql.ExcuteNonQuery(cmd);
        }

        void DataGrid_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            // Uppercases the credit account as the user leaves each record, so the value is saved
            // in upper case.
            record.Cells["tk_du"].Value = record.Cells["tk_du"].Value.ToString().ToUpper();
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            // Invalid dates keep the dialog open and leave bResult unchanged.
            if (!CheckValid()) return;
            bResult = true;
            if (!isFirstLoad)
            {
                // XuLy must already be assigned here, because this branch dereferences it whenever
                // isFirstLoad is false.
                XuLy.GenSql();
                XuLy.oBrowse_CTRL_R(null, null);
            }
            this.Hide();
        }
        /// <summary>
        /// The checks run in a fixed order, and each one runs only while flag is still true. The
        /// first failure shows its numbered message, moves focus to the offending field and skips
        /// the rest.
        /// </summary>
        bool CheckValid()
        {
            bool flag = true;
            // The opening-period date comes from the system variable M_NGAY_KY1 and acts as the
            // lower bound for the end date.
            DateTime tdate = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
            if (flag && (txtNgay_ct1.Value == null || (txtNgay_ct1.Value != null && txtNgay_ct1.Value.ToString() == "")))
            {
                ExMessageBox.Show(2425, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct1.Focus();
            }
            if (flag && txtNgay_ct1.IsValueValid == false)
            {
                ExMessageBox.Show(2430, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
            }
            if (flag && (txtNgay_ct2.Value == null || (txtNgay_ct2.Value != null && txtNgay_ct2.Value.ToString() == "")))
            {
                ExMessageBox.Show(2440, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct2.Focus();
            }
            if (flag && txtNgay_ct2.IsValueValid == false)  // Ngày nhập vào không hợp lệ
            {
                ExMessageBox.Show(2445, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct2.SelectAll();
                txtNgay_ct2.Focus();
            }
            if (flag && Convert.ToDateTime(txtNgay_ct2.Value) < tdate)
            {
                ExMessageBox.Show(2450, "Từ ngày phải lớn hơn hoặc bằng ngày của kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct2.Focus();
                txtNgay_ct2.SelectAll();
            }
            // A start date later than the end date, for example 10th after 5th, is rejected and
            // focus goes back to the start date.
            if (flag && Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value))
            {
                ExMessageBox.Show(2455, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
            }
            return flag;
        }
        /// <summary>
        /// Hides the base ShowDialog so callers get bResult instead of the window's own dialog
        /// result.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        public StartUp XuLy
        {
            get;
            set;
        }
        private void FrmGltchd44Loc_Loaded(object sender, RoutedEventArgs e)
        {
            var TbNam = StartupBase.SysObj.DmdvcsInfo;
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // The unit code box becomes read-only when the dmdvcs table holds one unit or
                // none.
                DataSet ds = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand("select count(1) from dmdvcs"));
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    txtMaDVCS.IsReadOnly = DalnoLio.Sys.Data.ToDec(ds.Tables[0].Rows[0][0]) <= 1;
            }), System.Windows.Threading.DispatcherPriority.Background);
            // The filter id and table list are set on load, before AdvanceFilter can generate SQL
            // from the search grid.
            GridSearch.filterID = "Gltchd44";
            GridSearch.tableList = "v_Gltchd44";
            txtNgay_ct1.Focus();
        }
        private void txtMaKhach_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                if (txtMaKhach.RowResult != null)
                {
                    // The customer name column is chosen by language: ten_kh when M_LAN is "V",
                    // otherwise ten_kh2.
                    if (StartupBase.M_LAN.Equals("V"))
                        lblTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                    else
                        lblTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
                }
            }
            else
                lblTenKhach.Text = "";
        }

        void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            MaskedTextBox txt = sender as MaskedTextBox;
            // A blank masked box is reset to "1" when it loses focus, so it is never left empty.
            if (string.IsNullOrEmpty(txt.Text.Trim()))
                txt.Text = "1";
        }

        #region internal
        internal string GetAdvFilter()
        {
            // Unit and customer codes are matched by prefix, with quotes doubled. For example,
            // unit "A" and customer "K1" give "ma_dvcs LIKE 'A%' and ma_kh LIKE 'K1%'".
            string swhere = string.Format("ma_dvcs LIKE '{0}%'", txtMaDVCS.Text.Trim().Replace("'", "''"));
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                swhere += string.Format(" and ma_kh LIKE '{0}%'", txtMaKhach.Text.Trim().Replace("'", "''"));
            // A non-empty advanced filter replaces the whole unit/customer condition instead of
            // being ANDed to it.
            if (AdvanceFilter != null && AdvanceFilter.Length > 0)
                swhere = AdvanceFilter;
            return swhere;
        }

        internal string GetDhFilter()
        {
            string swhere = string.Format("ma_dvcs LIKE '{0}%'", txtMaDVCS.Text.Trim().Replace("'", "''"));
            // A date bound is added only when its box holds a valid, non-null value. The date is
            // written as yyyyMMdd text.
            if(TxtNgay_dh1.Value!=null && TxtNgay_dh1.Value!=DBNull.Value && TxtNgay_dh1.IsValueValid)
                swhere += string.Format(" AND ngay_ct >= '{0:yyyyMMdd}'",TxtNgay_dh1.dValue);
            if (TxtNgay_dh2.Value != null && TxtNgay_dh2.Value != DBNull.Value && TxtNgay_dh2.IsValueValid)
                swhere += string.Format(" AND ngay_ct <= '{0:yyyyMMdd}'", TxtNgay_dh2.dValue);
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                swhere += string.Format(" and ma_kh LIKE '{0}%'", txtMaKhach.Text.Trim().Replace("'", "''"));
            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                swhere += string.Format(" and ma_qs LIKE '{0}%'", txtMa_qs.Text.Trim().Replace("'", "''"));

            // Both contract bounds pass ma_hd and the typed number through dbo.PadL with the
            // length of so_ct, so the two sides are compared at the same width. The trailing "))"
            // closes both the padl call and the bracket opened before dbo.PadL.
            int pad_l = DalnoLio.Sql.Data.GetFieldLength("so_ct");
            if (!string.IsNullOrEmpty(txtSo_hd1.Text.Trim()))
            {
                string swhere1 = "dbo.padl('" + txtSo_hd1.Text.Trim().Replace("'", "''") + "', " + pad_l.ToString() + ", ' '))";
                swhere += " and (dbo.PadL(RTRIM(ma_hd), " + pad_l.ToString() + ", ' ') >= " + swhere1;
            }

            if (!string.IsNullOrEmpty(txtSo_hd2.Text.Trim()))
            {
                string swhere1 = "dbo.padl('" + txtSo_hd2.Text.Trim().Replace("'", "''") + "', " + pad_l.ToString() + ", ' '))";
                swhere += " and (dbo.PadL(RTRIM(ma_hd), " + pad_l.ToString() + ", ' ') <= " + swhere1;
            }
            // A contract type of "*" means no type condition is added.
            if (txtLoai_hd.Text.Trim() != "*")
                swhere += " and loai_hd = '" + txtLoai_hd.Text.Trim().Replace("'", "''") + "'";
            return swhere;
        }
        #endregion



    }
}
