/*
 * Lets the user print, preview or export to PDF a customer balance report for the records tagged
 * in Records, working on a private copy of the shared report dataset. Kieu_in picks the mode. "1"
 * produces one output per tagged customer by filtering the tables and refilling the tbInfo row
 * each time. Any other value filters to all tagged customers at once and rebuilds tbResult by
 * joining balances, details and tbInfo. Customer tax code, address and phone come from the Dmkh
 * cache, which queries dmkh on the first lookup of a code. Each print routine closes the form when
 * done.
 */
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmReport4;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace ARSO2MKH
{
    /// <summary>
    /// Interaction logic for Arso1t2in.xaml
    /// </summary>
    public partial class Arso1t2In : Form
    {
        /// <summary>
        /// Private copy of StartUp.DataSourceReport; the filters and the tbResult table are applied
        /// here, so the shared source is left untouched.
        /// </summary>
        DataSet _dsIN;
        public Arso1t2In()
        {
            InitializeComponent();
            // The report group comes from the command settings; the sub-group is later taken from
            // txtKieuIn.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString();
            this.Kieu_in = StartUp.Kieu_in;
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Committing pending changes first means the copy below starts with every
            // tbTotalBalance row in the unchanged state.
            StartUp.DataSourceReport.Tables["tbTotalBalance"].AcceptChanges();
            _dsIN = StartUp.DataSourceReport.Copy();
            GridSearch.DSource = _dsIN;
            if (!_dsIN.Tables.Contains("tbResult"))
            {
                // Balances are joined to their detail rows by ma_kh and then paired with tbInfo
                // without a key, so every joined row also carries the tbInfo columns, renamed with
                // _right where they clash.
                DataTable tbl1 = LeftJoinDataTables(_dsIN.Tables["tbTotalBalance"].DefaultView.ToTable(), _dsIN.Tables["tbDetail"].DefaultView.ToTable(), "ma_kh");
                tbl1 = LeftJoinDataTables(tbl1, _dsIN.Tables["tbInfo"], "");
                tbl1.TableName = "tbResult";
                _dsIN.Tables.Add(tbl1);
            }
            GridSearch.SubReportGroupName = txtKieuIn.Text;
        }
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            Print();
            Close();
        }

        #region Properties
        public DataTable Info { get; set; }
        #endregion
        private void Print()
        {
            // Writing the mode back to StartUp means the next instance of this form, whose
            // constructor reads StartUp.Kieu_in, opens with the same mode.
            StartUp.Kieu_in = Kieu_in;
            if (Kieu_in == "1") InTungTrang(PrintAction.Print);
            else InLienTuc(PrintAction.Print);
        }

        private void InTungTrang(PrintAction action)
        {
            GridSearch.UpdatePageInfo();
            DataRow rInfo = _dsIN.Tables["tbInfo"].Rows[0];
            string ma_kh = "";
            // Records must be set before printing; entries that are not data records, or whose tag
            // cell reads False, are skipped.
            for (int i = 0; i < this.Records.Count; i++)
            {
                if (!(this.Records[i] is DataRecord row) || row.Cells["tag"].Value.ToString() == "False") continue;
                ma_kh = row.Cells["ma_kh"].Value.ToString().Trim();
                // Both views are narrowed to this one customer, e.g. ma_kh A01 gives the filter
                // ma_kh = 'A01'.
                _dsIN.Tables["tbTotalBalance"].DefaultView.RowFilter = "ma_kh = '" + ma_kh + "'";
                _dsIN.Tables["tbDetail"].DefaultView.RowFilter = "ma_kh = '" + ma_kh + "'";

                // Names are read from the working view, which the filter above limits to this
                // customer.
                rInfo["ma_kh"]  = _dsIN.Tables["tbTotalBalance"].DefaultView[0]["ma_kh"].ToString().Trim();
                rInfo["ten_kh"] = _dsIN.Tables["tbTotalBalance"].DefaultView[0]["ten_kh"].ToString().Trim();
                rInfo["ten_kh2"] = _dsIN.Tables["tbTotalBalance"].DefaultView[0]["ten_kh2"].ToString().Trim();

                // Tax code, address and phone come through the cache, which goes to the database
                // only on the first request for a code.
                Dmkh dmKh = Dmkh.List[ma_kh];
                rInfo["ma_so_thue"] = dmKh.Ma_so_thue;
                // The same address is stored in both tbInfo address fields.
                rInfo["dia_chi_kh"] = rInfo["dia_chi"] = dmKh.Dia_chi;
                rInfo["dien_thoai"] = dmKh.Dien_thoai;
                switch (action)
                {
                    case PrintAction.Print:
                        GridSearch.V_In(1);
                        break;
                    case PrintAction.Preview:
                        GridSearch.V_Xem(false);
                        break;
                    case PrintAction.PDF:
                        IntPtr handle = new WindowInteropHelper(this).Handle;
                        GridSearch.V_XuatPdf(String.Empty, handle);
                        break;
                }
                // Clearing the tag marks the customer as done, so a later run over the same
                // Records skips it.
                row.Cells["tag"].Value = false;
            }
            // The form closes after the loop even when no record was tagged.
            Close();
        }

        private void InLienTuc(PrintAction action)
        {
            GridSearch.UpdatePageInfo();
            string macus = "";
            for (int i = 0; i < this.Records.Count; i++)
            {
                if (!(this.Records[i] is DataRecord row) || row.Cells["tag"].Value.ToString() == "False") continue;
                // Example: tagged customers A and B build 'A','B', which gives the filter ma_kh IN
                // ('A','B').
                if (macus != "") macus += ",";
                macus += "'" + row.Cells["ma_kh"].Value.ToString().Trim() + "'";
            }
            // With nothing tagged the form closes without any output, which also avoids building
            // an empty IN list.
            if (macus == "")
            {
                Close();
                return;
            }
            _dsIN.Tables["tbTotalBalance"].DefaultView.RowFilter = "ma_kh IN (" + macus + ")";
            _dsIN.Tables["tbDetail"].DefaultView.RowFilter = "ma_kh IN (" + macus + ")";
            // The table built on load or by an earlier run is dropped, so the new one can take the
            // same name.
            if (_dsIN.Tables.Contains("tbResult"))_dsIN.Tables.Remove("tbResult");
            DataTable tbl = LeftJoinDataTables(_dsIN.Tables["tbTotalBalance"].DefaultView.ToTable(), _dsIN.Tables["tbDetail"].DefaultView.ToTable(), "ma_kh");
            tbl = LeftJoinDataTables(tbl, _dsIN.Tables["tbInfo"], "");
            // tbInfo's ma_kh, ten_kh and ten_kh2 clash with the balance columns and arrive as
            // _right copies of the info row; for tagged rows they are overwritten with the row's
            // own customer values.
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                DataRow r = tbl.Rows[i];
                if (!DalnoLio.Sys.Data.ToBool(r["tag"])) continue;
                r["ma_kh_right"] = r["ma_kh"].ToString();
                r["ten_kh_right"] = r["ten_kh"].ToString();
                r["ten_kh2_right"] = r["ten_kh2"].ToString();
                Dmkh dmKh = Dmkh.List[r["ma_kh"].ToString()];
                r["ma_so_thue"] = dmKh.Ma_so_thue;
                r["dia_chi_kh"] = dmKh.Dia_chi;
                r["dien_thoai"] = dmKh.Dien_thoai;
            }
            // AcceptChanges leaves the edited rows in the unchanged state before the table is
            // added to the dataset.
            tbl.AcceptChanges();
            tbl.TableName = "tbResult";
            _dsIN.Tables.Add(tbl);
            // Unlike InTungTrang, a single output call covers all tagged customers here.
            switch (action)
            {
                case PrintAction.Print:
                    GridSearch.V_In(1);
                    break;
                case PrintAction.Preview:
                    GridSearch.V_Xem(false);
                    break;
                case PrintAction.PDF:
                    IntPtr handle = new WindowInteropHelper(this).Handle;
                    GridSearch.V_XuatPdf(String.Empty, handle);
                    break;
            }
            Close();
        }

        /// <summary>
        /// The default "2" selects continuous output; the constructor overwrites it with
        /// StartUp.Kieu_in.
        /// </summary>
        public static readonly DependencyProperty Kieu_inProperty =
        DependencyProperty.Register("Kieu_in", typeof(string), typeof(Arso1t2In),
            new UIPropertyMetadata("2"));
        public string Kieu_in
        {
            get { return (string)GetValue(Kieu_inProperty); }
            set { SetValue(Kieu_inProperty, value); }
        }

        /// <summary>
        /// Returns a new table with all tbLeft columns plus tbRight's columns. A right column whose
        /// name already exists on the left gets the suffix _right, and when a key is given the
        /// right key column is dropped. Each left row appears once per matching right row, or once
        /// with DBNull right values when nothing matches. The key is read with Field&lt;string&gt;,
        /// so it must be a string column. An empty key pairs every left row with every right row.
        /// </summary>
        private static DataTable LeftJoinDataTables(DataTable tbLeft,
            DataTable tbRight, string keyColumn)
        {
            // 1. Collect names of columns that already exist in tbLeft
            var leftColumnNames = tbLeft.Columns.Cast<DataColumn>().Select(col => col.ColumnName).ToHashSet();

            // 2. Choose columns from tbRight that should become new columns
            var selectedRightCols = tbRight.Columns.Cast<DataColumn>().Where(col => string.IsNullOrEmpty(keyColumn) || col.ColumnName != keyColumn)
                .Select(col => new
                                {
                                    OriginalName = col.ColumnName,
                                    // Add suffix only if the name collides with an existing left-side column
                                    NewName = leftColumnNames.Contains(col.ColumnName) ? col.ColumnName + "_right" : col.ColumnName,
                                    col.DataType
                                }).ToList();

            // Build the target table's schema
            DataTable result = tbLeft.Clone();               // structure from the left

            // the selected right-side columns (suffix added when necessary)
            foreach (var rc in selectedRightCols)
                result.Columns.Add(rc.NewName, rc.DataType);

            // ------------------------------
            // 3. Perform the left join
            // ------------------------------
            var joinedRows = string.IsNullOrEmpty(keyColumn) ?  // no key -> Cartesian product
                                tbLeft.AsEnumerable().SelectMany(left => tbRight.AsEnumerable().DefaultIfEmpty(), (left, right) => new { left, right }) :
                                tbLeft.AsEnumerable().GroupJoin(tbRight.AsEnumerable(), left => left.Field<string>(keyColumn),
                                                                right => right.Field<string>(keyColumn),
                                                                (left, details) => new { left, details })
                                      .SelectMany(e => e.details.DefaultIfEmpty(), (e, right) => new { e.left, right });

            // Example: a left row with ma_kh A and two detail rows for A yields two result rows,
            // while a left row B with no details yields one row with DBNull in the detail columns.
            foreach (var joined in joinedRows)
            {
                DataRow newRow = result.NewRow();

                // copy columns that came from the left table
                foreach (DataColumn leftCol in tbLeft.Columns)
                    newRow[leftCol.ColumnName] = joined.left[leftCol.ColumnName];

                // copy the selected columns from the right table
                foreach (var rc in selectedRightCols)
                    newRow[rc.NewName] = joined.right != null ? joined.right[rc.OriginalName] : DBNull.Value;

                result.Rows.Add(newRow);
            }

            return result;
        }

        /// <summary>
        /// A double-click on the report grid runs the same preview as the preview button.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.btXem_Click(null, null);
        }

        public RecordCollectionBase Records { get; set; }

        private void btXem_Click(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority, the preview runs after the click has been handled,
            // and Kieu_in is read when the action runs, not when the button is clicked.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            new Action(() =>
            {
                StartUp.Kieu_in = Kieu_in;
                if (Kieu_in == "1") InTungTrang(PrintAction.Preview);
                else InLienTuc(PrintAction.Preview);
            }));
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            new Action(() =>
            {
                StartUp.Kieu_in = Kieu_in;
                if (Kieu_in == "1") InTungTrang(PrintAction.PDF);
                else InLienTuc(PrintAction.PDF);
            }));
        }

        /// <summary>
        /// An emptied box falls back to "1", and the text becomes the sub-report group used by the
        /// grid.
        /// </summary>
        private void txtKieuIn_LostFocus(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtKieuIn.Text.Trim().Length == 0) txtKieuIn.Value = "1";
            GridSearch.SubReportGroupName = txtKieuIn.Text;
        }
    }

    /// <summary>
    /// Customer tax code, address and phone; List is one static cache shared by every lookup.
    /// </summary>
    class Dmkh
    {
        public static DmkhList List = new DmkhList();

        public string Ma_so_thue { get; set; }
        public string Dia_chi { get; set; }
        public string Dien_thoai { get; set; }
        public Dmkh() { }

        public Dmkh (string mst, string dc, string dt)
        {
            Ma_so_thue = mst;
            Dia_chi = dc;
            Dien_thoai = dt;
        }

    }
    class DmkhList
    {
        /// <summary>
        /// Keyed by the trimmed, lower-case customer code.
        /// </summary>
        Dictionary<string, Dmkh> list = new Dictionary<string, Dmkh>();

        public Dmkh this[string ma_kh]
        {
            get
            {
                return GetValue(ma_kh);
            }
        }

        /// <summary>
        /// Null or empty codes return a new blank Dmkh that is not cached. Otherwise the cached
        /// entry is returned, or the record is loaded and stored. A blank record is stored too when
        /// the code has no row, so later lookups of that code do not query again.
        /// </summary>
        private Dmkh GetValue(string ma_kh)
        {
            if (string.IsNullOrEmpty(ma_kh)) return new Dmkh();

            ma_kh = ma_kh.Trim().ToLower();

            Dmkh r = null;

            list.TryGetValue(ma_kh, out r);
            if (r != null) return r;

            r = LoadDmkh(ma_kh);

            list.Add(ma_kh, r);

            return r;
        }

        /// <summary>
        /// Reads the dmkh row through a parameter; only the first row is used, and no row gives a
        /// blank Dmkh.
        /// </summary>
        private Dmkh LoadDmkh(string ma_kh)
        {
            string sql = "select dia_chi,ma_so_thue, dien_thoai from dmkh where ma_kh=@ma_kh";
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql);
            cmd.Parameters.AddWithValue("@ma_kh", ma_kh);
            var ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 0) return new Dmkh();
            var r = ds.Tables[0].Rows[0];
            return new Dmkh(r["ma_so_thue"].ToString(), r["dia_chi"].ToString(), r["dien_thoai"].ToString());
        }

    }

}
