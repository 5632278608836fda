using System.Data;
using System.Windows;
using JalroTra;

namespace ZCGLDMKCVV
{
    /// <summary>
    /// The debit-account window of F6 (StartUp.OnF6): the allocation kind, the debit account and the
    /// coefficient accounts InsertCt writes (bound to row 0 of the DataContext table), and the list
    /// StartUp.GetDsVVF6 gives for them, whose lines are ticked in its "tag" column, the only one
    /// the user edits. OK commits the tick being edited and closes with true; the caller keeps the
    /// ticked lines of DataSource. As 507_Gldmpb's GldmpbF6.
    /// </summary>
    public partial class ZCGLDMKCVVF6 : Form
    {
        public string Stt_rec { get; set; }

        /// <summary>The lines to choose from, with their "tag" tick column.</summary>
        public DataView DataSource { get; private set; }

        public ZCGLDMKCVVF6()
        {
            InitializeComponent();
        }

        private void FrmF6_Loaded(object sender, RoutedEventArgs e)
        {
            txtTk.SearchInit();
            LoadList();
            txtKieu_pb.Focus();
        }

        /// <summary>Reads the list for the current unit entry, account and kind.</summary>
        private void LoadList()
        {
            DataSource = StartUp.GetDsVVF6(Stt_rec, txtTk.Text.Trim(), txtKieu_pb.Text.Trim());
            if (DataSource != null && !DataSource.Table.Columns.Contains("tag"))
                DataSource.Table.Columns.Add("tag", typeof(bool)).DefaultValue = false;
            if (DataSource != null)
                foreach (DataRow r in DataSource.Table.Rows)
                    if (r["tag"] is System.DBNull) r["tag"] = false;
            grdList.ItemsSource = DataSource;
        }

        private void txtKieu_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            LoadList();
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTen_tk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"].ToString();
            LoadList();
        }

        /// <summary>
        /// The tick column is the only one the user can change; the other columns are read only.
        /// </summary>
        private void grdList_AutoGeneratingColumn(object sender, System.Windows.Controls.DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Column.IsReadOnly = e.PropertyName != "tag";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtKieu_pb.Text.Trim() != "1" && txtKieu_pb.Text.Trim() != "2")
            {
                ExMessageBox.Show(StartupBase.SysObj, "Kiểu phân bổ là 1 hoặc 2!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKieu_pb.Focus();
                return;
            }
            // The caller reads the account's names from RowResult.
            if (txtTk.Text.Trim() == "" || !txtTk.CheckLostFocus() || txtTk.RowResult == null)
            {
                ExMessageBox.Show(StartupBase.SysObj, "Chưa khai báo tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.Focus();
                return;
            }
            // A tick still being edited reaches the row before the caller filters on it.
            grdList.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
