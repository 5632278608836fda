/*
 * A WPF dialog lists departments from dmbpht with a tick column and returns the ticked codes as a
 * comma-separated string, while DataHelper reads, deletes and inserts the code lists stored per
 * ma_ytcp in three link tables. The caller passes a filter and the codes to pre-tick through
 * SetListBpht, shows the dialog, and reads GetListBpht once OK sets DialogResult. The DataSource
 * property queries lazily and caches in tbl, and every handler reads and writes the shared tag
 * column of that cached view. isInternalChecked stops select-all events raised during row updates
 * from retagging the rows.
 */
using DalnoLio;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace COSXLSX.WELMEBEX
{
    public partial class ChonBPHT : Form
    {
        /// <summary>
        /// True only while a per-row handler sets AllChecker.Value, so that if this raises the
        /// select-all Checked or Unchecked handler, UpdateTag returns without overwriting every
        /// row's tag.
        /// </summary>
        private bool isInternalChecked = false;
        private CodeValueBindingObject Voucher_Lan0;
        private CodeValueBindingObject AllChecker;

        public ChonBPHT()
        {
            InitializeComponent();
            // Both objects are XAML resources; FindResource throws if a key is absent, so these
            // lookups must follow InitializeComponent.
            AllChecker = (CodeValueBindingObject)FindResource("AllChecker");
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // Voucher_Lan0 is true when the language code is "V", the same test that picks the
            // title text.
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            this.Title = StartupBase.M_LAN.Equals("V") ? "Danh sach bo phan truc tiep" : "Direct department list";
        }

        /// <summary>
        /// Cached query result; null means the next DataSource read queries the database again.
        /// </summary>
        System.Data.DataTable tbl = null;
        /// <summary>
        /// "2" limits the list to status2 '1', "4" to status2 '2', and any other value, including
        /// the default "0", shows both.
        /// </summary>
        private string loai_cp = "0";  // 2 - Trực tiếp; 4 - Gián tiếp
        System.Data.DataView DataSource
        {
            get
            {
                if (tbl != null) return tbl.DefaultView;

                string sql = "'1', '2'";
                if (loai_cp == "2") sql = "'1'";
                if (loai_cp == "4") sql = "'2'";
                // The tag column is cast to BIT so it loads as bool and starts false for every
                // row, which the (bool) casts elsewhere rely on.
                string cmd = "SELECT CAST(0 as BIT) as tag, ma_bpht, ten_bpht, ten_bpht2, tk_dd, status2 FROM dmbpht WHERE status2 IN (" + sql + ") ORDER BY ma_bpht";
                var ds = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand(cmd));
                tbl = ds.Tables[0];
                // Binding the grid here means each reload after tbl is reset also rebinds the grid
                // to the new rows.
                GrdBPHT.DataSource = tbl.DefaultView;
                return tbl.DefaultView;
            }
        }

        void SelectEntry()
        {
            // Returns when no record is active or the active one is not a data record, so group
            // and summary rows are never toggled.
            if (!(this.GrdBPHT.ActiveRecord is Infragistics.Windows.DataPresenter.DataRecord dataRecord)) return;
            if (dataRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

            var data = dataRecord.DataItem as System.Data.DataRowView;
            var newValue = (bool)data["tag"];
            newValue = !newValue;
            data["tag"] = newValue;

            //Check select all
            isInternalChecked = true;
            // Example: rows A, B, C with B and C ticked; toggling A to true makes all three true,
            // so the select-all box is ticked; toggling it back leaves a mix, so the box becomes
            // false.
            if (DataSource.Cast<System.Data.DataRowView>().All(x => (bool)x["tag"] == newValue))
                AllChecker.Value = newValue;
            else
                AllChecker.Value = false;
            isInternalChecked = false;

        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+A ticks all and Ctrl+U clears all, but
            // Ctrl+Shift+A does nothing.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A) SelectAll(true);
                if (e.Key == Key.U) SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space) SelectEntry();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GrdBPHT.FieldSettings.AllowRecordFiltering = true;

            // Activate the record
            if (GrdBPHT.Records.Count > 0)
            {
                // Queued at Background priority so it runs after the dispatcher's higher-priority
                // work already waiting, then activates and focuses the first record.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    GrdBPHT.ActiveRecord = GrdBPHT.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    GrdBPHT.Focus();
                }));
            }

        }


        /// <summary>
        /// Thiết lập danh sách BPHT đã chọn
        /// </summary>
        /// <param name="loai_cp">2 - Bộ phận trực tiếp; 4 - Bộ phận gián tiếp</param>
        /// <param name="ds_bpht">Danh sách mã BPHT</param>
        internal void SetListBpht(string loai_cp, string ds_bpht)
        {
            // Clearing the cache and setting loai_cp before the loop makes the first DataSource
            // read requery with the new filter.
            tbl = null;
            this.loai_cp = loai_cp;

            // Example: " A01,B02 " becomes ["A01", "B02"]; codes on both sides are trimmed before
            // comparing, and codes not in the list are left unticked.
            var ar = ds_bpht.Split(',').Select(x => x.Trim()).ToArray();
            foreach (System.Data.DataRowView r in DataSource)
            {
                r["tag"] = ar.Any(x => x == r["ma_bpht"].ToString().Trim());
            }
            // Ticks the select-all box only when no row is unticked; on an empty table Any is
            // false, so it is ticked.
            this.AllChecker.Value = !DataSource.Cast<System.Data.DataRowView>().Any(x => (bool)x["tag"] == false);
        }

        /// <summary>
        /// Trả về danh sách bộ phận khi người dùng đã chọn
        /// </summary>
        internal string GetListBpht()
        {
            // Ticked codes in ma_bpht order joined with ", ", e.g. "A01, B02", the same format
            // SetListBpht splits.
            var ds_bpht = DataSource.Cast<System.Data.DataRowView>().Where(a => (bool)a["tag"]).Select(b => (b["ma_bpht"].ToString().Trim())).ToArray();
            return string.Join(", ", ds_bpht);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Distinct status2 values among ticked rows; more than one means both groups are
            // mixed, so the message is shown and the dialog stays open. With nothing ticked, the
            // dialog still closes with true.
            var ds_status2 = DataSource.Cast<System.Data.DataRowView>().Where(a => (bool)a["tag"]).Select(b => (b["status2"].ToString().Trim())).Distinct().ToArray();
            if (ds_status2.Count() > 1)
            {
                ExMessageBox.Show(3431, "Chỉ được chọn danh sách bpht trực tiếp hoặc gián tiếp!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
                this.DialogResult = true;
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            Infragistics.Windows.DataPresenter.DataRecord rec = null;
            if (chk.DataContext != null)
            {
                rec = chk.DataContext as Infragistics.Windows.DataPresenter.DataRecord;
                if (rec != null)
                    if (rec.RecordType == Infragistics.Windows.DataPresenter.RecordType.SummaryRecord) return;
            }

            var data = rec.DataItem as System.Data.DataRowView;
            var view = data.DataView;

            //Check select all
            isInternalChecked = true;
            var newValue = chk.IsChecked.Value;
            // Compares every row of the record's own view against the box's new state to decide
            // the select-all state.
            if (view.Cast<System.Data.DataRowView>().All(x => (bool)x["tag"] == newValue))
                AllChecker.Value = newValue;
            else
                AllChecker.Value = false;
            isInternalChecked = false;
        }

        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            // An indeterminate (null) state is ignored.
            if (!chk.IsChecked.HasValue) return;
            UpdateTag(true);
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (!chk.IsChecked.HasValue) return;
            UpdateTag(false);
        }

        void SelectAll(bool value)
        {
            UpdateTag(value);
            // Recomputed from the rows afterwards because UpdateTag does nothing while
            // isInternalChecked is set.
            AllChecker.Value = !DataSource.Cast<System.Data.DataRowView>().Any(x => (bool)x["tag"] == false);
        }

        void UpdateTag(bool value)
        {
            if (isInternalChecked) return;
            foreach (System.Data.DataRowView data in DataSource)
                data["tag"] = value;
        }
    }

    /// <summary>
    /// Static helpers that store and read the code lists for one ma_ytcp in three link tables.
    /// </summary>
    class DataHelper
    {
        /// <summary>
        /// Removes the rows in each of the three tables with separate commands, in the order shown.
        /// </summary>
        public static void Delete(string ma_ytcp)
        {
            Delete_YTCP(ma_ytcp);
            Delete_BPHT(ma_ytcp);
            Delete_TKPB(ma_ytcp);
        }

        /// <summary>
        /// Only inserts; nothing already stored for ma_ytcp is removed here.
        /// </summary>
        public static void Save(string ma_ytcp, string lstytcp, string lstbpht, string lsttkpb)
        {
            SaveListYtcp(ma_ytcp, lstytcp);
            SaveListBpht(ma_ytcp, lstbpht);
            SaveListTkpb(ma_ytcp, lsttkpb);
        }

        private static System.Data.SqlClient.SqlCommand CreateCommand(string cmd, string ma_ytcp)
        {
            var command = new System.Data.SqlClient.SqlCommand(cmd);
            // A null ma_ytcp is sent as an empty string.
            command.Parameters.AddWithValue("@ma_ytcp", ma_ytcp ?? string.Empty);
            return command;
        }

        public static void Delete_YTCP(string ma_ytcp)
        {
            var cmd = "Delete from [cosxlsx-dmpbytcp] where ma_ytcp = @ma_ytcp";
            // ExcuteScalar runs the delete; its return value is ignored.
            Sql.ExcuteScalar(CreateCommand(cmd, ma_ytcp));
        }

        public static void Delete_BPHT(string ma_ytcp)
        {
            var cmd = "Delete from [cosxlsx-dmytcp-bppb] where ma_ytcp = @ma_ytcp";
            Sql.ExcuteScalar(CreateCommand(cmd, ma_ytcp));
        }

        public static void Delete_TKPB(string ma_ytcp)
        {

            var cmd = "Delete from [cosxlsx-dmytcp-tkpb] where ma_ytcp = @ma_ytcp";
            Sql.ExcuteScalar(CreateCommand(cmd, ma_ytcp));
        }

        public static string GetListYTCP(string ma_ytcp)
        {
            var cmd = "select ma_ytcp, ma_ytcp0 from [cosxlsx-dmpbytcp] where ma_ytcp = @ma_ytcp order by ma_ytcp0";
            var ds = Sql.ExcuteReader(CreateCommand(cmd, ma_ytcp));
            // Values are trimmed and joined with ", ", matching the format SaveListYtcp splits.
            var lst = ds.Tables[0].Rows.Cast<System.Data.DataRow>().Select(b => (b["ma_ytcp0"].ToString().Trim())).ToArray();
            return string.Join(", ", lst);
        }

        public static string GetListBPHT(string ma_ytcp)
        {
            var cmd = "select ma_ytcp, ma_bpht from [cosxlsx-dmytcp-bppb] where ma_ytcp = @ma_ytcp order by ma_bpht";
            var ds = Sql.ExcuteReader(CreateCommand(cmd, ma_ytcp));
            var lst = ds.Tables[0].Rows.Cast<System.Data.DataRow>().Select(b => (b["ma_bpht"].ToString().Trim())).ToArray();
            return string.Join(", ", lst);
        }

        public static string GetListTKPB(string ma_ytcp)
        {
            var cmd = "select ma_ytcp, tk from [cosxlsx-dmytcp-tkpb] where ma_ytcp = @ma_ytcp order by tk";
            var ds = Sql.ExcuteReader(CreateCommand(cmd, ma_ytcp));
            var lst = ds.Tables[0].Rows.Cast<System.Data.DataRow>().Select(b => (b["tk"].ToString().Trim())).ToArray();
            return string.Join(", ", lst);
        }

        public static void SaveListYtcp(string ma_ytcp, string strlist)
        {
            // Null or empty lists insert nothing; a list of spaces still splits into one blank
            // item and inserts it.
            if (string.IsNullOrEmpty(strlist)) return;
            var ar = strlist.Split(',').Select(x => x.Trim()).ToArray();
            // The "1 = 0" query returns no rows but gives a table with the right columns, so
            // NewRow produces a row of the matching shape.
            var cmd = "select * from [cosxlsx-dmpbytcp] where 1 = 0";
            var ds = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand(cmd));
            System.Data.DataTable table = ds.Tables[0];
            // Date and time are read once so every row in this call gets the same stamp, used for
            // both the date/time/user_id and date0/time0/user_id0 fields.
            var date = DateTime.Now.Date;
            var time = DateTime.Now.ToString("HH:mm:ss");
            foreach (var item in ar)
            {
                var insert = table.NewRow();
                insert["ma_ytcp"] = ma_ytcp;
                insert["ma_ytcp0"] = item;
                insert["date"] = date;
                insert["time"] = time;
                insert["user_id"] = Sys.User.M_User_Id;
                insert["date0"] = date;
                insert["time0"] = time;
                insert["user_id0"] = Sys.User.M_User_Id;
                // Each row is inserted on its own through the shared helper, not through an
                // adapter update of the table.
                LordeVik.ListFunc.inserRowInDataBase("[cosxlsx-dmpbytcp]", insert, StartupBase.SysObj);
            }
        }

        /// <summary>
        /// Same pattern as SaveListYtcp, storing department codes in ma_bpht.
        /// </summary>
        public static void SaveListBpht(string ma_ytcp, string strlist)
        {
            if (string.IsNullOrEmpty(strlist)) return;
            var ar = strlist.Split(',').Select(x => x.Trim()).ToArray();
            var cmd = "select * from [cosxlsx-dmytcp-bppb] where 1 = 0";
            var ds = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand(cmd));
            System.Data.DataTable table = ds.Tables[0];
            var date = DateTime.Now.Date;
            var time = DateTime.Now.ToString("HH:mm:ss");
            foreach (var item in ar)
            {
                var insert = table.NewRow();
                insert["ma_ytcp"] = ma_ytcp;
                insert["ma_bpht"] = item;
                insert["date"] = date;
                insert["time"] = time;
                insert["user_id"] = Sys.User.M_User_Id;
                insert["date0"] = date;
                insert["time0"] = time;
                insert["user_id0"] = Sys.User.M_User_Id;
                LordeVik.ListFunc.inserRowInDataBase("[cosxlsx-dmytcp-bppb]", insert, StartupBase.SysObj);
            }
        }

        /// <summary>
        /// Same pattern again, storing account codes in the tk column.
        /// </summary>
        public static void SaveListTkpb(string ma_ytcp, string strlist)
        {
            if (string.IsNullOrEmpty(strlist)) return;
            var ar = strlist.Split(',').Select(x => x.Trim()).ToArray();
            var cmd = "select * from [cosxlsx-dmytcp-tkpb] where 1 = 0";
            var ds = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand(cmd));
            System.Data.DataTable table = ds.Tables[0];
            var date = DateTime.Now.Date;
            var time = DateTime.Now.ToString("HH:mm:ss");
            foreach (var item in ar)
            {
                var insert = table.NewRow();
                insert["ma_ytcp"] = ma_ytcp;
                insert["tk"] = item;
                insert["date"] = date;
                insert["time"] = time;
                insert["user_id"] = Sys.User.M_User_Id;
                insert["date0"] = date;
                insert["time0"] = time;
                insert["user_id0"] = Sys.User.M_User_Id;
                LordeVik.ListFunc.inserRowInDataBase("[cosxlsx-dmytcp-tkpb]", insert, StartupBase.SysObj);
            }
        }

    }

}
