/*
 * Edits one invoice row, held as the window's DataContext, in Add, Copy, Edit or View mode. On
 * load the row is seeded, and the supplier name is read from the supplier lookup. When the invoice
 * number box loses focus, the invoices that a stored procedure returns for the unit, supplier and
 * account prefix are searched for that number. A match is copied into the row; otherwise a picker
 * lists them all. OK validates the row, checks that no other record already uses its stt_rec, runs
 * the insert-or-update procedure and writes the id it returns back into the row.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using SmDefine;
using DalnoLio;
using System;
using System.Linq;

namespace Selmetra
{
    /// <summary>
    /// Interaction logic for newFormAp.xaml
    /// </summary>	
    public partial class newFormAp : FormList
    {
        /// <summary>
        /// Set once in the constructor; it decides the edit flag, cancel state, button layout,
        /// title, and whether leaving the number box runs the invoice lookup.
        /// </summary>
        public SmDefine.ActionTask Mode { get; set; }
        /// <summary>
        /// Resource object taken from the window's resources; its IsEditMode flag is false only in
        /// View mode.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        /// <summary>
        /// The bound row, assigned in frm_Loaded; every handler below reads or writes its columns,
        /// so they rely on Loaded having run first.
        /// </summary>
        DataRowView r = null;

        public newFormAp(ActionTask mode)
        {
            InitializeComponent();
            Mode = mode;

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            FormInEditMode.IsEditMode = (Mode != ActionTask.View);
            // Editing modes start as cancelled and are cleared only when OK saves, so closing the
            // window any other way counts as a cancel.
            IsCancel = (Mode != ActionTask.View);
            if (Mode == ActionTask.View) ConfirmGV.ButtonType = 1;
        }

        private void frm_Loaded(object sender, RoutedEventArgs e)
        {
            // If DataContext is not a DataRowView, r stays null and the first column write below
            // throws.
            r = DataContext as DataRowView;
            switch (Mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    Title = IsVie ? "Them hoa don" : "Add invoice";
                    // -1 marks an unsaved row: IsExist then treats every stored record as another
                    // one, and Save replaces it with the id it gets back. Copy resets it too, so
                    // the copy is saved as a new record.
                    r["id"] = -1;
                    r["ma_dvcs"] = DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim();
                    txtMa_kh.SetFocus();
                    break;

                case ActionTask.Edit:
                    Title = IsVie ? "Sua hoa don" : "Edit invoice";
                    txtMa_kh.SetFocus();
                    break;

                case ActionTask.View:
                    Title = IsVie ? "Xem hoa don" : "View invoice";
                    ConfirmGV.pnlButton.btnOk.Focus();
                    break;
            }

            txtMa_kh.SearchInit();
            // Called with null arguments to fill the supplier name from the lookup's current
            // result, since no focus change has happened yet.
            txtMa_kh_PreviewLostFocus(null, null);
        }



        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message, moves focus
        /// and returns false. The database check runs only after the local ones pass. An empty
        /// stt_rec means the typed number was never matched or picked.
        /// </summary>
        private bool CheckValid()
        {
            if (txtMa_kh.Text.Trim() == "")
            {
                ExMessageBox.Show(200, "Chưa vào mã nhà cung cấp.", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtMa_kh.SetFocus(); return false;
            }
            if (txtSo_ct.Text.Trim() == "")
            {
                ExMessageBox.Show(201, "Chưa vào số hóa đơn.", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtSo_ct.Focus(); return false;
            }
            if (r["stt_rec"].ToString().Trim() == "")
            {
                ExMessageBox.Show(203, "Số hóa đơn không hợp lệ.", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtSo_ct.Focus(); return false;
            }
            if (IsExist())
            {
                ExMessageBox.Show(202, "Số hóa đơn đã được khai báo.", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtSo_ct.Focus(); return false;
            }
            return true;
        }

        /// <summary>
        /// In View mode OK only closes with DialogResult false and saves nothing. A failed check
        /// leaves the window open and still cancelled.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (Mode == ActionTask.View)
            {
                IsCancel = false;
                DialogResult = false;
                return;
            }

            if (!CheckValid()) return;
            Save();
            IsCancel = false;
            DialogResult = true;
        }


        /// <summary>
        /// Every parameter comes from the bound row's columns, not from the text boxes. The scalar
        /// result becomes the row's id, so for a row sent with -1, a later save updates it instead
        /// of inserting again.
        /// </summary>
        private void Save()
        {
            SqlCommand cmd = new SqlCommand("EXEC dbo.Selmetra_ApInsertOrUpdate @Id, @Stt_rec, @Stt_rec_pn,@Ma_ct, @Ma_dvcs, @Ma_kh, @Tk, @Ma_qs,@Ngay_lct, @Ngay_ct,@So_ct,@Ngay_ct0,@So_ct0,@Ma_nt,@Tien_hd");

            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Sys.Data.ToInt(r["id"]);
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = r["stt_rec"];
            cmd.Parameters.Add("@Stt_rec_pn", SqlDbType.VarChar).Value = r["stt_rec_pn"];
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = r["ma_ct"];
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = r["ma_dvcs"];
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = r["ma_kh"];
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = r["tk"];
            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = r["ma_qs"];
            cmd.Parameters.Add("@Ngay_lct", SqlDbType.SmallDateTime).Value = r["ngay_lct"];
            cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = r["ngay_ct"];
            cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = r["so_ct"];
            cmd.Parameters.Add("@Ngay_ct0", SqlDbType.SmallDateTime).Value = r["ngay_ct0"];
            cmd.Parameters.Add("@So_ct0", SqlDbType.VarChar).Value = r["so_ct0"];
            cmd.Parameters.Add("@Ma_nt", SqlDbType.VarChar).Value = r["ma_nt"];
            cmd.Parameters.Add("@Tien_hd", SqlDbType.Decimal).Value = r["tien_hd"];

            object val = Sql.ExcuteScalar(cmd);
            r["id"] = Sys.Data.ToInt(val);
        }

        /// <summary>
        /// A duplicate is another record with a different id but the same stt_rec. A null or blank
        /// result means none was found.
        /// </summary>
        private bool IsExist()
        {
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 stt_rec FROM ctbocb30 WHERE id != @Id AND stt_rec = @Stt_rec");

            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Sys.Data.ToInt(r["id"]);
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = r["stt_rec"];

            object val = Sql.ExcuteScalar(cmd);
            if (val != null) return val.ToString().Trim() != "";
            return false;
        }


        /// <summary>
        /// Runs when the supplier box loses focus, and once from frm_Loaded. Both name columns are
        /// stored in the row, and the label shows the one matching IsVie. With no lookup result,
        /// the label and both names are cleared.
        /// </summary>
        void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_kh.RowResult == null)
            {
                tblTen_kh.Text = "";
                r["ten_kh"] = "";
                r["ten_kh2"] = "";
            }
            else
            {
                tblTen_kh.Text = txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
                r["ten_kh"] = txtMa_kh.RowResult["ten_kh"];
                r["ten_kh2"] = txtMa_kh.RowResult["ten_kh2"];
            }
        }

        /// <summary>
        /// A "%" is appended to the account text, so "331" is sent as "331%" and an empty box sends
        /// "%". The unit code comes from StartUp.Ma_dvcs, not from the row.
        /// </summary>
        private DataSet LoadData()
        {
            SqlCommand cmd = new SqlCommand("Exec [Selmetra_GethdAp] @ma_dvcs, @ma_kh, @Tk");
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMa_kh.Text.Trim();
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.Ma_dvcs;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = txtTk.Text.Trim() + "%";

            DataSet ds = Sql.ExcuteReader(cmd);
            return ds;
        }

        /// <summary>
        /// Lower-cased number captured in txtSo_ct_GotFocus; it is compared ignoring case.
        /// </summary>
        string OldSo_ct = "";
        private void txtSo_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Mode == ActionTask.View) return;

            string so_ct = txtSo_ct.Text.Trim();
            // A non-empty number that is unchanged since focus was gained skips the reload; for
            // example, "HD01" on entry and "hd01" on leaving count as equal. An empty box always
            // goes on to the picker.
            if (!string.IsNullOrEmpty(so_ct) && so_ct.Equals(OldSo_ct, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            DataSet ds = LoadData();
            DataTable tbl = ds.Tables[0];

            // The sort orders the picker's list, and it makes FirstOrDefault return the first
            // matching row in so_ct0 order.
            tbl.DefaultView.Sort = "so_ct0";
            DataRowView row = null;

            if (so_ct != "")
            {
                // Compares the trimmed so_ct0 of each row with the typed number, ignoring case.
                row = tbl.DefaultView.Cast<DataRowView>().FirstOrDefault(x => x["so_ct0"].ToString().Trim().Equals(so_ct, StringComparison.OrdinalIgnoreCase));
                if (row != null)
                {
                    UpdateInfo(row);
                    return;
                }
            }

            // No match: the old invoice key no longer belongs to the typed number, so it is
            // cleared and CheckValid rejects the number until one is matched or picked.
            r["stt_rec"] = "";

            // The picker opens at ApplicationIdle, after the focus change has finished. Closing it
            // with no active record leaves the row without an invoice key.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var FormActive = new FrmInvAp();

                // The picker shows the same sorted view that was searched above.
                FormActive.grdDSHD.DataSource = tbl.DefaultView;
                FormActive.ShowDialog();
                if (FormActive.grdDSHD.ActiveRecord == null) return;
                row = (FormActive.grdDSHD.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;

                UpdateInfo(row);
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Deferred at Background priority, so it runs after the current focus handling. It copies
        /// each column whose name exists in both tables, stt_rec included, which is what CheckValid
        /// needs. Row columns with no match in the source keep their values.
        /// </summary>
        private void UpdateInfo(DataRowView row)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Normalises the box to the matched number as stored, trimmed.
                txtSo_ct.Text = row["so_ct0"].ToString().Trim();

                DataTable source = row.Row.Table;
                DataTable dest = r.Row.Table;
                foreach (DataColumn column in dest.Columns)
                {
                    if (source.Columns.Contains(column.ColumnName))
                        r[column.ColumnName] = row[column.ColumnName];
                }

                txtNgay_ct.Focus();

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Records the number on entry, so txtSo_ct_LostFocus can tell whether it changed.
        /// </summary>
        private void txtSo_ct_GotFocus(object sender, RoutedEventArgs e)
        {
            OldSo_ct = txtSo_ct.Text.Trim().ToLower();
        }
    }
}
