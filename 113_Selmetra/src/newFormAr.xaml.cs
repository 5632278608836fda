/*
 * Edits one receivable invoice row, the DataRowView given as DataContext, in a dialog whose mode
 * decides whether fields are editable and whether OK saves. On load the row is seeded for add or
 * copy and the customer name is filled in. Leaving the invoice number field looks the number up
 * among the invoices loaded for the current customer and account, then copies the match into the
 * row or opens a picker. On OK, CheckValid runs the field checks and a duplicate check against the
 * database, then Save sends the row to a stored procedure and writes back the returned id. The
 * handlers all read or write the shared row r, which frm_Loaded sets.
 */
using System.Windows;
using DalnoLio;
using System.Data;
using SmDefine;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;
using System;
using System.Linq;
using LorlaNor;
using System.Windows.Input;



namespace Selmetra
{
    public partial class newFormAr : FormList
    {
        public ActionTask Mode { get; set; }
        /// <summary>
        /// Resource object looked up by key in the constructor; its IsEditMode flag is true in
        /// every mode except View.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        DataRowView r = null;
        /// <summary>
        /// Lower-cased invoice number captured when the field gains focus, used to skip the lookup
        /// when the number has not changed.
        /// </summary>
        private string OldSo_ct = "";

        /// <summary>
        /// Mode is fixed here, and the edit state, the cancel flag and the OK button type are all
        /// derived from it before the form loads.
        /// </summary>
        public newFormAr(ActionTask mode)
        {
            InitializeComponent();
            this.Mode = mode;
            this.FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            this.FormInEditMode.IsEditMode = Mode != ActionTask.View;
            this.IsCancel = Mode != ActionTask.View;
            if (Mode == ActionTask.View) this.ConfirmGV.ButtonType = 1;
        }

        private void frm_Loaded(object sender, RoutedEventArgs e)
        {
            r = DataContext as DataRowView;

            switch (this.Mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    this.Title = IsVie ? "Them hoa don" : "Add invoice";
                    // -1 marks the row as not yet saved; IsExist filters on it and Save replaces
                    // it with the id the procedure returns.
                    r["id"] = -1;
                    r["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs.Trim();
                    this.txtMa_kh.SetFocus();                    
                    break;
                case ActionTask.Edit:
                    this.Title = IsVie ? "Sua hoa don" : "Edit invoice";
                    this.txtMa_kh.SetFocus();                    
                    break;
                case ActionTask.View:
                    this.Title = IsVie ? "Xem hoa don" : "View invoice";
                    this.ConfirmGV.pnlButton.btnOk.Focus();
                    break;
            }

            txtMa_kh.SearchInit();            
            // Called directly with null arguments to show the customer name for the row as loaded;
            // the handler uses neither argument.
            txtMa_kh_PreviewLostFocus(null, null);            
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, which shows its message and moves
        /// focus to the field to correct. The key check relies on txtSo_ct_LostFocus, which clears
        /// stt_rec when the typed number has no match.
        /// </summary>
        private bool CheckValid()
        {
            if (txtMa_kh.Text.Trim() == "")
            {
                ExMessageBox.Show(100, "Chưa vào mã khách hàng.", MessageBoxButton.OK, MessageBoxImage.Asterisk);  
                txtMa_kh.SetFocus();
                return false;
            }
            if (txtSo_ct.Text.Trim() == "")
            {
                ExMessageBox.Show(101, "Chưa vào số hóa đơn.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSo_ct.Focus();
                return false;
            }
           if (r["stt_rec"].ToString().Trim() == "")
            {
                ExMessageBox.Show(103, "Số hóa đơn không hợp lệ.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSo_ct.Focus();
                return false;
            }
            // The only check that queries the database, so it runs last, after the field checks
            // pass.
            if (IsExist())
            {
                ExMessageBox.Show(102, "Số hóa đơn đã được khai báo.", MessageBoxButton.OK, MessageBoxImage.Asterisk); 
                txtSo_ct.Focus();
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In View mode OK only closes the dialog with a false result and never validates or
            // saves.
            if (Mode == ActionTask.View) { this.IsCancel = false; this.DialogResult = false; return; }
            if (!CheckValid()) return;
            Save();
            this.IsCancel = false; this.DialogResult = true;
        }
        /// <summary>
        /// Parameters bind by name, so their order here need not follow the EXEC text. The row's id
        /// is then set to the procedure's scalar result converted to int, which in Add mode
        /// overwrites the -1.
        /// </summary>
        private void Save()
        {
            var cmd = new SqlCommand("EXEC dbo.Selmetra_ArInsertOrUpdate @Id, @Stt_rec, @Ma_ct, @Ma_dvcs, @Ma_kh, @Tk ,@Ma_qs, @Ngay_lct, @Ngay_ct, @So_ct ,@Ma_nt, @Tien_hd");

            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = DalnoLio.Sys.Data.ToInt(r["id"]);
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = r["stt_rec"];
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = r["ma_ct"];
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = r["ma_dvcs"];
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = r["ma_kh"];
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = r["tk"];
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = r["ma_qs"];
            cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = r["ngay_ct"];
            cmd.Parameters.Add("@Ngay_lct", SqlDbType.SmallDateTime).Value = r["ngay_lct"];
            cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = r["so_ct"];
            cmd.Parameters.Add("@Ma_nt", SqlDbType.VarChar).Value = r["ma_nt"];
            cmd.Parameters.Add("@Tien_hd", SqlDbType.Decimal).Value = r["tien_hd"];
            object t = Sql.ExcuteScalar(cmd);
            r["id"] = DalnoLio.Sys.Data.ToInt(t);
        }
        /// <summary>
        /// True when another row in ctbocb20 has the same stt_rec. The id filter excludes the row
        /// being edited, so re-saving an existing invoice is not a duplicate, while a new row with
        /// id -1 matches any existing row. A null or blank result means no duplicate.
        /// </summary>
        private bool IsExist()
        {
            var cmd = new SqlCommand("SELECT TOP 1 stt_rec FROM ctbocb20 WHERE id != @Id AND stt_rec = @Stt_rec");
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = DalnoLio.Sys.Data.ToInt(r["id"]);
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = r["stt_rec"];

            object rec_exists = Sql.ExcuteScalar(cmd);
            return rec_exists != null && rec_exists.ToString().Trim() != "";
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // With no customer chosen, the displayed name and both stored names are cleared, so a
            // stale name is not saved.
            if (txtMa_kh.RowResult == null) { tblTen_kh.Text = ""; r["ten_kh"] = ""; r["ten_kh2"] = ""; return; }
            tblTen_kh.Text = txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            r["ten_kh"] = txtMa_kh.RowResult["ten_kh"];
            r["ten_kh2"] = txtMa_kh.RowResult["ten_kh2"];
        }

        /// <summary>
        /// Fetches the candidate invoices for the unit, the typed customer and the typed account;
        /// the account gets a trailing percent sign, so "A1" is sent as "A1%".
        /// </summary>
        private DataSet LoadData()
        {
            var cmd = new SqlCommand("Exec [Selmetra_GethdAr] @ma_dvcs, @ma_kh, @Tk");
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMa_kh.Text.Trim();
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.Ma_dvcs;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = txtTk.Text.Trim()+"%";
            return Sql.ExcuteReader(cmd);

        }
        private void txtSo_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Mode == ActionTask.View) return;
            var so_ct = txtSo_ct.Text.Trim();
            // An unchanged non-empty number skips the reload. An empty number never returns here,
            // so it always reaches the picker.
            if (!string.IsNullOrEmpty(so_ct) && so_ct.Equals(OldSo_ct, StringComparison.OrdinalIgnoreCase)) return;
            var ds = LoadData();
            var tbl = ds.Tables[0];

            // Sorting by so_ct orders both the search below and the list the picker shows.
            tbl.DefaultView.Sort = "so_ct";
            DataRowView row = null;

            if (so_ct != "")
            {
                // Matching trims and ignores case, so a typed "ab1" finds a stored "AB1 "; the
                // first match in sorted order wins.
                row = tbl.DefaultView.Cast<DataRowView>().FirstOrDefault(x => x["so_ct"].ToString().Trim().Equals(so_ct, StringComparison.OrdinalIgnoreCase));
                if (row != null) { UpdateInfo(row); return; }
            }

            // No match: the old invoice key no longer belongs to the typed number, so it is
            // cleared and CheckValid rejects the number until one is matched or picked.
            r["stt_rec"] = "";

            // The picker opens at ApplicationIdle, after the focus change has finished. Closing it
            // with no active record leaves r without an invoice key.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var frm = new FrmInvAr();
                frm.grdDSHD.DataSource = tbl.DefaultView;
                frm.ShowDialog();
                if (frm.grdDSHD.ActiveRecord == null) return;
                row = (frm.grdDSHD.ActiveRecord as DataRecord).DataItem as DataRowView;
                UpdateInfo(row);
            }), DispatcherPriority.ApplicationIdle, null);
        }
        /// <summary>
        /// Posted at Background priority so it runs after the current focus change. It writes the
        /// chosen number back, copies each column of r's table that also exists in the loaded table
        /// while leaving the others unchanged, then moves focus to the date field.
        /// </summary>
        private void UpdateInfo(DataRowView row)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtSo_ct.Text = row["so_ct"].ToString().Trim();
                var tbl = row.Row.Table; var tblR = r.Row.Table;
                foreach (DataColumn cl in tblR.Columns) { if (tbl.Columns.Contains(cl.ColumnName)) r[cl.ColumnName] = row[cl.ColumnName]; }
                txtNgay_ct.Focus();
            }), DispatcherPriority.Background, null);
        }

        private void txtSo_ct_GotFocus(object sender, RoutedEventArgs e)
        {
            // Taken on entry so that the value at focus loss can be compared with what the field
            // held before editing.
            OldSo_ct = txtSo_ct.Text.Trim().ToLower();
        }
    }
}
