/*
 * Drives a WPF allocation form with two Infragistics grids: grdPh is bound to the ph table's
 * default view and grdCt to ct's. When a grdPh record is activated, ct is filtered to that
 * record's keys. Three cttt30 queries then fill each ct row's amounts and audit columns, and the
 * record's da_pb and tien_chua_pb are recomputed. Buttons and F-keys run PhanBo operations (Auto,
 * Delete, F3, F8) on the active record, or on every checked "chon" record in turn through
 * dispatcher-chained steps. SetSource and SetSource2 rebind both tables and share state across
 * calls: Ss_num, Str_filter_ph, Str_so_ct_hd and chk_Ph.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using JalroTra;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Themes;

namespace Apttpb
{
    /// <summary>
    /// Interaction logic for ApttpbView.xaml
    /// </summary>
    public partial class ApttpbView : Form
    {
        /// <summary>
        /// Default value "#,0" is a .NET custom numeric format: thousands-grouped, no decimal
        /// places.
        /// </summary>
        public static readonly DependencyProperty M_IP_TIENProperty = DependencyProperty.Register("M_IP_TIEN", typeof(string), typeof(ApttpbView), new UIPropertyMetadata("#,0"));
        /// <summary>
        /// Proxies the static StartUp.CmdQuery, so assigning it here changes what every Refresh and
        /// Refresh2 reloads.
        /// </summary>
        public SqlCommand CmdQuery { get { return StartUp.CmdQuery; } set { StartUp.CmdQuery = value; } }

        /// <summary>
        /// Every allocation action on this form (Auto, Delete, F3, F8) delegates to this single
        /// instance.
        /// </summary>
        PhanBo @pb = new PhanBo();
        public DataTable ph; //Master
        public DataTable ct;//Detail
        public string Ma_ct_hd = "PC1"; //Ma_ct hoá đơn
        /// <summary>
        /// Membership is tested with string.Contains, so it is a substring test: "PC" or "N1" also
        /// count as members. Contains("") is true, which is why callers also test Ma_ct_hd == ""
        /// separately.
        /// </summary>
        private string Str_ma_ct_pb = "PC1,BN1,DMO,PN6,PXF,PK1,PN9"; //Nhóm chứng từ phân bổ
        public string Ma_dvcs_hd = ""; // Mã đơn vị cơ sở hoá đơn(check nếu option phân bổ chữ ký khác mã đvcs)
        /// <summary>
        /// Resource looked up in Form_Loaded; its Value is set to whether StartUp.M_LAN equals "V".
        /// </summary>
        private CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Built only on the first SetSource/SetSource2 call (Ss_num == 1) and reapplied unchanged
        /// to ph on every later call.
        /// </summary>
        private string Str_filter_ph = "";
        /// <summary>
        /// OR-chain of tk_i/ma_kh clauses from get_Chuois; an empty string makes SetSource use the
        /// placeholder clause that matches blank tk_i and ma_kh.
        /// </summary>
        private string Str_so_ct_hd;
        public string Stt_rec_hd = "";
        /// <summary>
        /// An empty value adds no stt_rec0 condition to the ct filter. The value "notRecordActive"
        /// appends "1 = 0", so the ct view shows no rows.
        /// </summary>
        public string Stt_rec0 = "";
        /// <summary>
        /// Read by get_arr_so_ct through Count, so it must be assigned before the first SetSource
        /// call that takes the stt_rec_pn branch.
        /// </summary>
        public List<string> Arr_so_ct_hd;
        /// <summary>
        /// Counts SetSource/SetSource2 calls; only the value 1 triggers building Str_filter_ph.
        /// </summary>
        private int Ss_num = 1;
        /// <summary>
        /// Set false when the first ph filter matches no rows. Later calls in the stt_rec_pn branch
        /// then force the ct view to "1=0".
        /// </summary>
        private bool chk_Ph = true;
       

        /// <summary>
        /// Sizes the window, installs the row highlight used for rows tagged "*", and disables
        /// grdCt record filtering unless system variable M_PBHD_SHOW_FILTER_CT is "1".
        /// </summary>
        public ApttpbView()
        {
            InitializeComponent();

            this.Width = 960;
            this.Height = 680;

            // The value list is split on ';', so "*" creates a single trigger. Rows whose tag
            // column is "*" get a pale yellow background.
            SetRowColorByTag("tag", "*", Color.FromRgb(248, 241, 192));
            if (StartUp.SysObj.GetSysVar("M_PBHD_SHOW_FILTER_CT").ToString().Trim() != "1")
            {
                this.grdCt.FieldSettings.AllowRecordFiltering = false;
            }
        }
        // ReSharper disable InconsistentNaming
        private void grdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is marked handled before closing so the key is not processed further.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }

        Style defaultDataRecordCellAreaStyle;

        /// <summary>
        /// Rebuilds the sort of grdCt's first field layout. The pbHd button sorts by ngay_ct0 then
        /// so_ct0; any other sender sorts by ngay_dh. The null check covers Checked firing before
        /// grdCt exists, and sender must be a RadioButton because radio.Name is read.
        /// </summary>
        private void loaiPb_Checked(object sender, RoutedEventArgs e)
        {
            if (this.grdCt == null) return;
            var radio = sender as RadioButton;
            this.grdCt.FieldLayouts[0].SortedFields.Clear();
            if (radio.Name == "pbHd")
            {
                grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_ct0", System.ComponentModel.ListSortDirection.Ascending, false));
                grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("so_ct0", System.ComponentModel.ListSortDirection.Ascending, false));
            }
            else
            {
                grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_dh", System.ComponentModel.ListSortDirection.Ascending, false));
            }
        }

        /// <summary>
        /// Replaces grdCt's cell-area style with one based on the current style, or on the
        /// Office2k7Blue theme default when none is set. It adds one DataTrigger per ';'-separated
        /// value, each comparing Record.DataItem.&lt;ColumnTag&gt; to that value and setting the
        /// background. Example: ("tag", "A;B", c) adds two triggers, and rows whose tag is A or B
        /// get brush c.
        /// </summary>
        public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color)
        {
            this.defaultDataRecordCellAreaStyle = grdCt.FieldLayoutSettings.DataRecordCellAreaStyle;  // save defaultstyle
            Style newareastyle = new Style(typeof(DataRecordCellArea));
            if (defaultDataRecordCellAreaStyle == null)
            {
                newareastyle.BasedOn = DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                newareastyle.BasedOn = defaultDataRecordCellAreaStyle;
            }
            //define binding

            var binding = new Binding("Record.DataItem." + ColumnTag);
            // Self-relative source starts the path at the DataRecordCellArea, so Record.DataItem
            // resolves to the underlying row.
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            var setter = new Setter(DataRecordCellArea.BackgroundProperty, new SolidColorBrush(color));
            string[] mang = ArrValue.Split(';');
            DataTrigger[] dtrange = new DataTrigger[mang.Length];
            for (int i = 0; i < mang.Length; i++)
            {
                dtrange[i] = new DataTrigger();
                dtrange[i].Binding = binding;
                dtrange[i].Value = mang[i];
                dtrange[i].Setters.Add(setter);
                newareastyle.Triggers.Add(dtrange[i]);
            }
            try
            {
                grdCt.FieldLayoutSettings.DataRecordCellAreaStyle = newareastyle;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Without modifiers: F3 and F8 run the PhanBo operation only when both grids have an
        /// active record, F5 reloads, and Escape closes. F4 does nothing. With Ctrl, Tab cycles
        /// focus from grdPh to grdCt (activating its first record if none is active) and from grdCt
        /// to Btn_pb.
        /// </summary>
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F4:
                        break;
                    case Key.F3:
                        if (this.grdPh.ActiveRecord == null || this.grdCt.ActiveRecord == null) break;

                        pb.F3(this.grdPh.ActiveRecord as DataRecord, this.grdCt.ActiveRecord as DataRecord);
                        break;

                    case Key.F5:
                        Refresh();
                        break;

                    case Key.F8:
                        if (this.grdPh.ActiveRecord == null || this.grdCt.ActiveRecord == null) break;

                        pb.F8(this.grdPh.ActiveRecord as DataRecord, this.grdCt.ActiveRecord as DataRecord);
                        break;

                    case Key.Escape:
                        e.Handled = true;
                        this.Close();
                        break;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                        // IsFocused is true only when the grid element itself holds focus, not
                        // when a cell editor inside it does.
                        if (this.grdPh.IsFocused)
                        {
                            if (this.grdCt.ActiveRecord == null && this.grdCt.Records.Count > 0)
                            {
                                this.grdCt.ActiveRecord = this.grdCt.Records[0];
                            }
                            this.grdCt.Focus();
                        }
                        else if (this.grdCt.IsFocused)
                        {
                            this.Btn_pb.Focus();
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Re-runs StartUp.CmdQuery and needs at least two result tables: table 0 goes to ph and
        /// table 1 to ct. Fewer tables, or a null result, leaves the grids as they are.
        /// </summary>
        private void Refresh()
        {
            if (StartUp.CmdQuery != null)
            {
                var ds = Sql.ExcuteReader(StartUp.CmdQuery);
                if (ds == null || ds.Tables.Count < 2)
                    return;
                this.SetSource(ds.Tables[0], ds.Tables[1]);
            }
        }

        /// <summary>
        /// Same as Refresh but goes through SetSource2, which binds synchronously. pb_Click and
        /// pb_f3_Click depend on that because they read grdPh records right after the call.
        /// </summary>
        private void Refresh2()
        {
            if (StartUp.CmdQuery != null)
            {
                var ds = Sql.ExcuteReader(StartUp.CmdQuery);
                if (ds == null || ds.Tables.Count < 2)
                    return;
                this.SetSource2(ds.Tables[0], ds.Tables[1]);
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-empty StartUp.Stt_rec hides the "chon" column. pb_Click and xoa_Click test
            // that column's visibility to choose the single-record path over the checked-records
            // path.
            if (StartUp.Stt_rec != "")
            {
                this.grdPh.FieldLayouts[0].Fields["chon"].Visibility = Visibility.Hidden;
                this.grdPh.FieldLayouts[0].Fields["chon"].Width = new FieldLength(0);
            }

            Voucher_Lan0 = (CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartUp.M_LAN.Equals("V");

            // Binds whatever ph and ct the caller assigned to the public fields before the form
            // loaded.
            this.SetSource(this.ph, this.ct);

            this.grdPh.Focus();

            // Queued at Background priority so the language change runs after loading and binding
            // work already queued.
            Dispatcher.BeginInvoke(new Action(() => this.ChangeLanguage(StartUp.M_LAN, this)), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Filters ct to the activated record and recomputes each ct row's amounts from cttt30. It
        /// writes the totals back to the record's da_pb and tien_chua_pb cells, then marks ct rows
        /// that have an audit entry for this voucher.
        /// </summary>
        private void grdPh_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grdch = sender as BasicGridView;
            if (grdch.ActiveRecord == null) return;
            var record1 = grdch.ActiveRecord as DataRecord;

            // The filter row has no data cells to read.
            if (record1 is FilterRecord) return;
            var stt_rec = record1.Cells["stt_rec"].Value.ToString();
            var ma_dvcs = record1.Cells["ma_dvcs"].Value.ToString();
            var ma_kh = record1.Cells["ma_kh"].Value.ToString();
            var tk_i = record1.Cells["tk_i"].Value.ToString();
            var ma_nt = record1.Cells["ma_nt"].Value.ToString();

            // Temporary filter without the tag condition, so stt_rec_arr below covers every ct row
            // matching the record's keys, including zero-amount rows.
            ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk_i, ma_nt, false);

            // Sum of tien_dt per (stt_rec_tt, tk) allocated by this voucher for this account and
            // customer.
            var cmd = "SELECT stt_rec_tt, tk, SUM(ISNULL(tien_dt, 0)) tien_dt FROM cttt30 " +
                         " WHERE stt_rec = @Stt_rec AND tk = @tk AND ma_kh = @Ma_kh GROUP BY stt_rec_tt, tk";
            var cmd1 = new SqlCommand(cmd);
            cmd1.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd1.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk_i;
            cmd1.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = ma_kh;
            var ds1 = Sql.ExcuteReader(cmd1);
            DataRowCollection rowCollection1 = null;
            if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
            {
                // A primary key on (stt_rec_tt, tk) lets Rows.Find look up each ct row by its
                // stt_rec and tk.
                ds1.Tables[0].PrimaryKey = new[] { ds1.Tables[0].Columns[0], ds1.Tables[0].Columns[1] };
                rowCollection1 = ds1.Tables[0].Rows;
            }

            // Quotes each visible stt_rec with apostrophes doubled. Example: rows A1 and B'2 give
            // " AND stt_rec_tt IN('A1','B''2')". When the view is empty, no IN clause is added.
            var stt_rec_arr = ct.DefaultView.Cast<DataRowView>().Select(x => x["stt_rec"].ToString()).ToArray();
            var stt_rec_arr_str = string.Join(",", stt_rec_arr.Select(x => $"'{x.Replace("'", "''")}'").ToArray());
            if (stt_rec_arr_str.Trim() != "")
            {
                stt_rec_arr_str = " AND stt_rec_tt IN(" + stt_rec_arr_str + ")";
            }
            // Same sum, but for every other voucher (stt_rec != @Stt_rec).
            cmd = "SELECT stt_rec_tt, tk, SUM(ISNULL(tien_dt, 0)) tien_dt FROM cttt30 " +
                         " WHERE stt_rec != @Stt_rec" + $"{stt_rec_arr_str}" + " AND tk = @tk AND ma_kh = @Ma_kh GROUP BY stt_rec_tt, tk";
            var cmd2 = new SqlCommand(cmd);
            cmd2.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd2.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk_i;
            cmd2.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = ma_kh;
            var ds2 = Sql.ExcuteReader(cmd2);
            DataRowCollection rowCollection2 = null;
            if (ds2 != null && ds2.Tables.Count > 0 && ds2.Tables[0].Rows.Count > 0)
            {
                ds2.Tables[0].PrimaryKey = new[] { ds2.Tables[0].Columns[0], ds2.Tables[0].Columns[1] };
                rowCollection2 = ds2.Tables[0].Rows;
            }

            var tien_da_pb = 0m;
            var tien_con_ptx = 0m;

            // Walks every row of ct, not only the filtered view, so rows outside the filter are
            // also reset to zero allocation.
            foreach (DataRow row in ct.Rows)
            {
                if (rowCollection2 != null)
                {
                    var row1 = rowCollection2.Find(new[] { row["stt_rec"].ToString().Trim(), row["tk"].ToString().Trim() });
                    if (rowCollection2 != null && row1 != null)
                    {
                        row["t_tien_dt"] = row1["tien_dt"];
                    }
                    else
                    {
                        row["tien_con_pt"] = row["tien_hd"];
                        row["t_tien_dt"] = 0;
                    }
                }
                else
                {
                    row["tien_con_pt"] = row["tien_hd"];
                    row["t_tien_dt"] = 0;
                }
                if (rowCollection1 != null)
                {
                    var row1 = rowCollection1.Find(new[] { row["stt_rec"].ToString().Trim(), row["tk"].ToString().Trim() });
                    if (row1 != null)
                    {
                        row["tien_dt"] = row1["tien_dt"];
                    }
                    else
                    {
                        row["tien_dt"] = 0;
                    }
                }
                else
                {
                    row["tien_dt"] = 0;
                }

                //Tiền còn phải phân bổ
                row["tien_con_pt0"] = PhanBo.ToDec(row["tien_hd"]) - PhanBo.ToDec(row["t_tien_dt"]);

                //Tiền phân bổ
                tien_con_ptx = PhanBo.ToDec(row["tien_dt"]);
                // Example: tien_hd 1000, other vouchers 300, this voucher 200 gives tien_con_pt0 =
                // 700 and tien_con_pt = 500, and adds 200 to tien_da_pb.
                row["tien_con_pt"] = PhanBo.ToDec(row["tien_con_pt0"]) - tien_con_ptx;
                tien_da_pb += tien_con_ptx;

            }

            record1.Cells["da_pb"].Value = tien_da_pb;
            // Example: t_tien_nt 1500 and tien_da_pb 200 give tien_chua_pb 1300.
            record1.Cells["tien_chua_pb"].Value = PhanBo.ToDec(record1.Cells["t_tien_nt"].Value) - tien_da_pb;
            // Commits the computed values so ct holds no pending row changes from this
            // recalculation.
            ct.AcceptChanges();

            // Outside the allocation voucher group, shows only rows linked to Stt_rec_hd.
            // Otherwise it reapplies the key filter with tag = true, which hides rows that are
            // untagged and have all three amounts at zero.
            if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
            {
                ct.DefaultView.RowFilter = "stt_rec_pn like '" + Stt_rec_hd + "'" + (Stt_rec0 != "" ? (Stt_rec0 == "notRecordActive" ? " and 1 = 0" : " and stt_rec0 like '" + Stt_rec0 + "'") : " and 1=1");
            }
            else
            {
                ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk_i, ma_nt, true);
            }


            string cmd0;
            try
            {
                // Audit query: allocation date, time and user for each (stt_rec_tt, tk) of this
                // voucher, with user_name from userinfo.
                cmd0 = "SELECT a.stt_rec_tt, a.tk, a.date_pb, a.time_pb, a.user_id_pb, b.user_name as user_name_pb FROM " +
                       "cttt30 a LEFT JOIN userinfo b ON a.user_id_pb = b.user_id " +
                       "WHERE a.stt_rec = @Stt_rec AND a.tk = @tk";
                var cmd3 = new SqlCommand(cmd0);
                cmd3.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
                cmd3.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk_i;
                var ds0 = Sql.ExcuteReader(cmd3);
                DataRowCollection rowCollection = null;
                if (ds0 != null && ds0.Tables.Count > 0 && ds0.Tables[0].Rows.Count > 0)
                {
                    ds0.Tables[0].PrimaryKey = new[] { ds0.Tables[0].Columns[0], ds0.Tables[0].Columns[1] };
                    rowCollection = ds0.Tables[0].Rows;
                }

                // Matched rows get tag "*", which triggers the highlight style, plus the audit
                // values. Unmatched rows are cleared to "" and DBNull so nothing stale is left
                // from a previously activated record.
                DataRow row0 = null;
                foreach (DataRow row in ct.Rows)
                {
                    if (rowCollection != null)
                    {
                        row0 = rowCollection.Find(new[] { row["stt_rec"], row["tk"] });
                        if (row0 != null)
                        {
                            row["tag"] = "*";
                            row["date_pb"] = row0["date_pb"];
                            row["time_pb"] = row0["time_pb"];
                            row["user_id_pb"] = row0["user_id_pb"];
                            row["user_name_pb"] = row0["user_name_pb"];
                            continue;
                        }
                    }
                    row["tag"] = "";
                    row["date_pb"] = DBNull.Value;
                    row["time_pb"] = DBNull.Value;
                    row["user_id_pb"] = DBNull.Value;
                    row["user_name_pb"] = DBNull.Value;
                }

                // Activates the first ct record after the refilter.
                if (this.grdCt.Records.Count > 0)
                {
                    this.grdCt.ActiveRecord = this.grdCt.Records[0];
                }
            }
            catch (Exception)
            {

            }
        }

        private string GetFilter(string ma_dvcs, string ma_kh, string tk, string ma_nt, bool tag)
        {
            string filter;
            if (StartUp.M_PB_DVCS_CK == "1")
            {
                filter = $"ma_dvcs like '{ma_dvcs}' AND ma_kh like '{ma_kh}' AND tk like '{tk}' AND ma_nt LIKE '{ma_nt}'";
            }
            else
            {
                filter = $"ma_kh like '{ma_kh}' AND tk like '{tk}' AND ma_nt LIKE '{ma_nt}'";
            }
            if (tag)
            {
                filter += " AND (tag = '*' OR tien_con_pt0 <> 0 OR tien_dt <> 0 OR tien_con_pt <> 0)";
            }

            return filter;
        }

        private void pb_Click(object sender, RoutedEventArgs e)
        {
            // Records whose row has "chon" checked; a DBNull or false value does not count.
            var selectedRecords = grdPh.Records
                .Select(a => a as DataRecord)
                .Where(b => ((b.DataItem as DataRowView)["chon"] as bool?) == true)
                .ToArray();
            // Stores positions rather than records because Refresh2 rebinds grdPh and replaces its
            // DataRecord objects.
            var selectedIndexes = selectedRecords.Select(record => Array.IndexOf(grdPh.Records.Cast<DataRecord>().ToArray(), record)).ToArray();
            Refresh2();
            // Maps the saved positions back onto the reloaded records, assuming the reload keeps
            // the same row order.
            selectedRecords = selectedIndexes.Select(i => grdPh.Records[i] as DataRecord).ToArray();
            this.grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            // A hidden "chon" column means single-record mode (set in Form_Loaded): allocate only
            // the active record.
            if (this.grdPh.FieldLayouts[0].Fields["chon"].Visibility == Visibility.Hidden)
            {
                //chọn 1 phiếu
                if (this.grdPh.Records.Count == 0 || grdCt.Records.Count == 0)
                {
                    ExMessageBox.Show(-1245, "Không có chứng từ để phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (this.grdPh.ActiveRecord == null || this.grdPh.ActiveRecord is FilterRecord) return;
                pb.Auto(this.grdPh.ActiveRecord as DataRecord, this.grdCt, pbHd.IsChecked == true ? LoaiPb.HoaDon : LoaiPb.ChungTu);
            }
            else
            {
                if (selectedRecords.Length == 0)
                {
                    ExMessageBox.Show(11, "Chưa chọn chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Stops without a message when PhanBo.CanModify rejects any checked record for the
                // "F3" action.
                if (selectedRecords.Any(x => !PhanBo.CanModify(x.Cells["stt_rec"].Value.ToString(), x.Cells["ma_ct"].Value.ToString(), "F3")))
                {
                    return;
                }

                // True when any checked record already has an allocation; those must be deleted
                // before allocating again.
                if (CheckchonDapb(selectedRecords))
                {
                    ExMessageBox.Show(-1270, "Phải xóa phân bổ của các hóa đơn trước!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Allocation proceeds only when the server check returns "1" for the checked set.
                if (!Checkhdpb(selectedRecords))
                {
                    ExMessageBox.Show(-1245, "Không có chứng từ để phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                StartUp.IsPhanboCheckChon = true;
                Phanbodachon(selectedRecords, 0);
            }
            // After the queued work, reactivates each selected record in turn at Background
            // priority. Each activation reruns grdPh_RecordActivated, refreshing its da_pb and
            // tien_chua_pb, and then the prior active record is restored.
            var curActiveRecord = grdPh.ActiveRecord;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var selectedIndex in selectedIndexes)
                {
                    grdPh.ActiveRecord = grdPh.Records[selectedIndex];
                }
                grdPh.ActiveRecord = curActiveRecord;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns true only when stored procedure Apttpb-Checkhd yields "1" in the first cell.
        /// Records are deduplicated through PhItemComparer and sent in a temp table #list.
        /// </summary>
        private bool Checkhdpb(DataRecord[] records)
        {
            var tbl = records.Select(x =>
            {
                var row = x.DataItem as DataRowView;
                return new PhItem(row["stt_rec"].ToString().Trim(), row["ma_dvcs"].ToString().Trim(), row["ma_kh"].ToString().Trim(), row["tk_i"].ToString().Trim());

            }).Distinct(new PhItemComparer()).ToArray();
            // SELECT ... INTO with WHERE 1 = 0 creates an empty #list whose columns take cttt30's
            // types.
            var cmd = $"SELECT stt_rec, ma_dvcs, ma_kh, tk INTO #list FROM cttt30 WHERE 1 = 0\n";
            // One INSERT per distinct item, with apostrophes doubled in each value. The whole
            // batch (create, inserts, EXEC, DROP) runs as one command.
            cmd = cmd + string.Join("\n", tbl.Select(x => $"INSERT INTO #list VALUES('{x.Stt_rec.Replace("'", "''")}', '{x.Ma_dvcs.Replace("'", "''")}', '{x.Ma_kh.Replace("'", "''")}', '{x.Tk.Replace("'", "''")}')").ToArray());
            cmd = cmd + $"\nEXEC [dbo].[Apttpb-Checkhd]";
            cmd = cmd + $"\nDROP TABLE #list";
            SqlCommand cmd0 = new SqlCommand(cmd);
            var ds0 = Sql.ExcuteReader(cmd0);
            if (ds0.Tables.Count == 0 || ds0.Tables[0].Rows.Count == 0)
            {
                return false;
            }

            return ds0.Tables[0].Rows[0][0].ToString().Trim() == "1";
        }

        /// <summary>
        /// Calls Apttpb-CheckAuto for each record and returns true at the first record whose first
        /// cell is "1". Empty results are skipped, so an empty array returns false.
        /// </summary>
        private bool CheckchonDapb(DataRecord[] records)
        {
            foreach (var x in records)
            {
                var cmd0 = new SqlCommand(@"EXEC [dbo].[Apttpb-CheckAuto] @Stt_rec, @tk, @Ma_kh");
                cmd0.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = (x.DataItem as DataRowView)["stt_rec"].ToString().Trim();
                cmd0.Parameters.Add("@tk", SqlDbType.Char).Value = (x.DataItem as DataRowView)["tk_i"].ToString().Trim();
                cmd0.Parameters.Add("@Ma_kh", SqlDbType.Char).Value = (x.DataItem as DataRowView)["ma_kh"].ToString().Trim();
                var ds0 = Sql.ExcuteReader(cmd0);
                if (ds0.Tables.Count == 0 || ds0.Tables[0].Rows.Count == 0)
                {
                    continue;
                }

                if (ds0.Tables[0].Rows[0][0].ToString().Trim() == "1")
                {
                    return true;
                }
            }
            return false;

        }

        private void Phanbodachon(DataRecord[] records, int index)
        {
            // An empty array does nothing: no deselect and no completion message.
            if (records.Length == 0) return;
            // Past the last index (3 for a 3-element array), clears all checks and queues the
            // completion message at Background priority.
            if (index >= records.Length)
            {
                //Deselect
                SelectAll(false);
                Dispatcher.BeginInvoke(new Action(() => ExMessageBox.Show(-2655, "Đã phân bổ xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk)), System.Windows.Threading.DispatcherPriority.Background);
                return;
            }
            // Each step runs at Send, the highest dispatcher priority. It activates record i,
            // which fires grdPh_RecordActivated and refilters ct to that record, then runs pb.Auto
            // against the refiltered grdCt and queues step i + 1.
            Dispatcher.BeginInvoke(new Action<DataRecord[], int>((a, i) =>
            {
                var record = a[i];
                grdPh.ActiveRecord = record;
                pb.Auto(this.grdPh.ActiveRecord as DataRecord, this.grdCt, pbHd.IsChecked == true ? LoaiPb.HoaDon : LoaiPb.ChungTu);
                Phanbodachon(a, i + 1);
            }), System.Windows.Threading.DispatcherPriority.Send, new object[] { records, index });
        }
        /// <summary>
        /// Runs Apttpb-Updata with one string parameter. xoa_Click passes a comma-joined list of
        /// stt_rec values.
        /// </summary>
        private DataSet UpdateDatapb(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand(@"EXEC [dbo].[Apttpb-Updata] @Stt_rec");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            var ds = Sql.ExcuteReader(cmd);
            return ds;
        }

        private void xoa_Click(object sender, RoutedEventArgs e)
        {
            // Discards any pending edit in grdPh before reading the check states.
            this.grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            if (this.grdPh.FieldLayouts[0].Fields["chon"].Visibility == Visibility.Hidden)
            {
                //chọn 1 phiếu
                StartUp.IsPhanboCheckChon = false;
                if (this.grdPh.ActiveRecord == null || this.grdPh.ActiveRecord is FilterRecord) return;
                pb.Delete(this.grdPh.ActiveRecord as DataRecord, this.grdCt, true);
            }
            else
            {
                var records = grdPh.Records
                    .Select(a => a as DataRecord)
                    .Where(b => ((b.DataItem as DataRowView)["chon"] as bool?) == true)
                    .ToArray();
                if (records.Length == 0)
                {
                    ExMessageBox.Show(12, "Chưa chọn chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Example: two checked records with stt_rec R1 and R2 give "R1,R2".
                string stt_rec_arr_str = string.Join(",", records.Select(b => (b.DataItem as DataRowView)["stt_rec"].ToString()).ToArray());

                UpdateDatapb(stt_rec_arr_str);

                // The delete proceeds only when at least one checked record is reported as
                // allocated.
                if (!CheckchonDapb(records))
                {
                    ExMessageBox.Show(-1280, "Phiếu này chưa được phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // The default button is No, so pressing Enter cancels.
                if (ExMessageBox.Show(-2665, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                        MessageBoxResult.No)
                {
                    return;
                }
                StartUp.IsPhanboCheckChon = true;
                Xoadachon(records, 0);
            }
        }

        /// <summary>
        /// Same Send-priority chain as Phanbodachon, but it calls pb.Delete and shows no completion
        /// message. An empty array returns immediately.
        /// </summary>
        private void Xoadachon(DataRecord[] records, int index)
        {
            if (records.Length == 0) return;
            if (index >= records.Length)
            {
                //Deselect
                SelectAll(false);
                return;
            }
            Dispatcher.BeginInvoke(new Action<DataRecord[], int>((a, i) =>
            {
                var record = a[i];
                grdPh.ActiveRecord = record;
                pb.Delete(this.grdPh.ActiveRecord as DataRecord, this.grdCt, true);
                Xoadachon(a, i + 1);
                // Runs after the next step is queued, so ct and ph are reloaded after each delete.
                Refresh();
            }), System.Windows.Threading.DispatcherPriority.Send, new object[] { records, index });
        }

        /// <summary>
        /// Both grids need a non-filter active record. Refresh2 then reloads and reactivates
        /// records by their saved index, so the check is repeated before pb.F3 in case the reload
        /// left either grid without an active record.
        /// </summary>
        private void pb_f3_Click(object sender, RoutedEventArgs e)
        {
            if (this.grdPh.ActiveRecord == null || this.grdPh.ActiveRecord is FilterRecord) return;
            if (this.grdCt.ActiveRecord == null || this.grdCt.ActiveRecord is FilterRecord) return;

            Refresh2();
            this.grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            if (this.grdPh.ActiveRecord != null && this.grdCt.ActiveRecord != null)
            {
                pb.F3(this.grdPh.ActiveRecord as DataRecord, this.grdCt.ActiveRecord as DataRecord);
            }
        }

        /// <summary>
        /// Like pb_f3_Click but runs pb.F8 without reloading first.
        /// </summary>
        private void xoa_f8_Click(object sender, RoutedEventArgs e)
        {
            if (this.grdPh.ActiveRecord == null || this.grdPh.ActiveRecord is FilterRecord) return;
            if (this.grdCt.ActiveRecord == null || this.grdCt.ActiveRecord is FilterRecord) return;
            this.grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            if (this.grdPh.ActiveRecord != null && this.grdCt.ActiveRecord != null)
            {
                pb.F8(this.grdPh.ActiveRecord as DataRecord, this.grdCt.ActiveRecord as DataRecord);
            }
        }

        private void huy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// ORs one "(tk_i like '&lt;tk&gt;' AND ma_kh like '&lt;ma_kh&gt;')" clause per row,
        /// reading columns tk and ma_kh. Example: two rows give "(...T1...K1) OR (...T2...K2)". An
        /// empty table returns "".
        /// </summary>
        public string get_Chuois(DataTable tb_1)
        {
            var p = tb_1.Rows.Count;
            var chuoi = "";
            for (int j = 0; j < tb_1.Rows.Count; j++)
            {
                if (j == p - 1)
                {
                    chuoi = chuoi + "(tk_i like '" + tb_1.Rows[j]["tk"] + "' AND ma_kh like '" + tb_1.Rows[j]["ma_kh"] + "')";

                }
                else
                {
                    chuoi = chuoi + "(tk_i like '" + tb_1.Rows[j]["tk"] + "' AND ma_kh like '" + tb_1.Rows[j]["ma_kh"] + "') OR ";

                }
            }

            return chuoi;
        }

        /// <summary>
        /// Like get_Chuois but reads tk_i and also matches so_ct. An empty table returns "1 = 0",
        /// which matches no rows, so any table with zero rows gives that result whatever its
        /// columns.
        /// </summary>
        public string get_Chuois_ph(DataTable tb_1)
        {
            var p = tb_1.Rows.Count;
            var chuoi = "";
            for (int j = 0; j < tb_1.Rows.Count; j++)
            {
                if (j == p - 1)
                {
                    chuoi = chuoi + "(tk_i like '" + tb_1.Rows[j]["tk_i"] + "' AND ma_kh like '" + tb_1.Rows[j]["ma_kh"] + "' AND so_ct like '" + tb_1.Rows[j]["so_ct"] + "')";

                }
                else
                {
                    chuoi = chuoi + "(tk_i like '" + tb_1.Rows[j]["tk_i"] + "' AND ma_kh like '" + tb_1.Rows[j]["ma_kh"] + "'  AND so_ct like '" + tb_1.Rows[j]["so_ct"] + "') OR ";

                }
            }


            if (chuoi == "")
            {
                return "1 = 0";
            }

            return chuoi;
        }

        /// <summary>
        /// ORs one so_ct equality clause per entry. An empty list returns "so_ct like ''", which
        /// matches only blank so_ct.
        /// </summary>
        public string get_arr_so_ct(List<string> arr_str)
        {
            var chuoi = "";
            for (int j = 0; j < arr_str.Count; j++)
            {
                if (j == arr_str.Count - 1)
                {
                    chuoi = chuoi + "(so_ct like '" + arr_str[j] + "')";

                }
                else
                {
                    chuoi = chuoi + "(so_ct like '" + arr_str[j] + "') OR ";

                }
            }


            if (chuoi != "")
            {
                return chuoi;
            }

            return "so_ct like ''";
        }

        /// <summary>
        /// Binds ph and ct and filters ct using the first ph row's keys. On the first call only, it
        /// derives Str_filter_ph, which pins grdPh to a fixed set of (tk_i, ma_kh, so_ct) triples.
        /// Bindings and active-record restore are deferred to Background priority.
        /// </summary>
        public void SetSource(DataTable ph, DataTable ct)
        {
            int indexPh = 0;
            int indexCt = 0;
            if (this.grdPh.ActiveRecord != null)
                indexPh = this.grdPh.ActiveRecord.Index;
            if (this.grdCt.ActiveRecord != null)
                indexCt = this.grdCt.ActiveRecord.Index;

            if (ph != null && ct != null)
            {
                if (ph.Rows.Count > 0)
                {
                    // Rows in the base currency StartUp.M_Ma_nt0 have their exchange-rate columns
                    // emptied.
                    string temp = StartUp.M_Ma_nt0;
                    foreach (DataRow item in ph.Rows)
                    {
                        if (item["ma_nt"].Equals(temp))
                        {
                            item["ty_gia"] = DBNull.Value;
                            item["ty_giaf"] = DBNull.Value;
                        }
                    }
                    var ma_dvcs = ph.Rows[0]["ma_dvcs"].ToString();
                    var ma_kh = ph.Rows[0]["ma_kh"].ToString();
                    var tk_i = ph.Rows[0]["tk_i"].ToString();
                    var ma_nt = ph.Rows[0]["ma_nt"].ToString().Trim();

                    if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                    {
                        ct.DefaultView.RowFilter = "stt_rec_pn like '" + Stt_rec_hd + "'" + (Stt_rec0 != "" ? (Stt_rec0 == "notRecordActive" ? " and 1 = 0" : " and stt_rec0 like '" + Stt_rec0 + "'") : " and 1=1");
                        if (!chk_Ph)
                        {
                            ct.DefaultView.RowFilter = @" 1=0";
                        }
                    }
                    else
                    {
                        ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk_i, ma_nt, true);
                    }
                }
                else
                {
                    ct.DefaultView.RowFilter = "1=0";
                }
            }

            // Later calls skip this block and reapply the stored Str_filter_ph. In the
            // allocation-group branch nothing assigns it, so ph's filter stays at its initial
            // empty value.
            if (Ss_num == 1)
            {
                if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                {
                    DataRow[] arr_row_hd;
                    arr_row_hd = ct.Select(" stt_rec_pn like '" + Stt_rec_hd + "'" + (Stt_rec0 != "" ? (Stt_rec0 == "notRecordActive" ? " and 1 = 0" : " and stt_rec0 like '" + Stt_rec0 + "'") : " and 1=1"));
                    DataTable tb_hd_ct;

                    if (arr_row_hd.Count() == 0)
                    {
                        tb_hd_ct = ct.Clone();

                    }
                    else
                    {
                        tb_hd_ct = arr_row_hd.CopyToDataTable();
                    }

                    Str_so_ct_hd = get_Chuois(tb_hd_ct);
                }

                // True when option M_PB_DVCS_CK is not "1". The ma_dvcs restriction below is added
                // only when the option is "1" and Ma_dvcs_hd is non-empty.
                var pbDVCSCK = StartUp.SysObj.GetOption("M_PB_DVCS_CK").ToString().Trim() != "1";

                if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                {
                    if (Str_so_ct_hd != "")
                    {
                        // AND binds tighter than OR, so this reads (listed so_ct AND tien_chua_pb
                        // = 0) OR tien_chua_pb > 0: fully allocated vouchers are kept only when
                        // listed in Arr_so_ct_hd.
                        Str_filter_ph = @"(" + Str_so_ct_hd + @") AND ((" + get_arr_so_ct(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND (ma_gd IN ('2','3','9') OR ma_ct LIKE 'DMO' AND ma_gd LIKE '')";
                        if (!pbDVCSCK && Ma_dvcs_hd != "")
                        {
                            Str_filter_ph += @" AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                        }
                    }
                    else
                    {
                        Str_filter_ph = @"(tk_i like '' AND ma_kh like '') AND ((" + get_arr_so_ct(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND (ma_gd IN ('2','3','9') OR ma_ct LIKE 'DMO' AND ma_gd LIKE '')";
                        if (!pbDVCSCK && Ma_dvcs_hd != "")
                        {
                            Str_filter_ph += @" AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                        }
                    }

                    DataRow[] arr_row;
                    // Rows matching the first-pass filter supply the triples for the persistent
                    // filter. Later reloads therefore keep the same vouchers even after
                    // tien_chua_pb changes.
                    arr_row = ph.Select(Str_filter_ph);
                    DataTable tb_hd_ph;
                    if (arr_row.Count() == 0)
                    {
                        // With no matches, an empty clone is enough because get_Chuois_ph returns
                        // "1 = 0" for any empty table.
                        tb_hd_ph = ct.Clone();

                    }
                    else
                    {
                        tb_hd_ph = arr_row.CopyToDataTable();
                    }


                    Str_filter_ph = @"(" + get_Chuois_ph(tb_hd_ph) + @") AND (ma_gd IN ('2','3','9') OR ma_ct LIKE 'DMO' AND ma_gd LIKE '')";
                    if (!pbDVCSCK && Ma_dvcs_hd != "")
                    {
                        Str_filter_ph += @" AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                    }
                    ph.DefaultView.RowFilter = Str_filter_ph;
                    // chk_Ph affects only later calls: ct's filter for this call was already set
                    // above.
                    if (ph.DefaultView.ToTable().Rows.Count == 0)
                    {
                        chk_Ph = false;
                    }

                }

                Ss_num++;
            }
            else
            {
                ph.DefaultView.RowFilter = Str_filter_ph;
            }
            // The grid is rebound only when a different table instance is passed in.
            if (this.ph != ph)
                Dispatcher.BeginInvoke(new Action(() => this.grdPh.DataSource = ph.DefaultView), System.Windows.Threading.DispatcherPriority.Background);
            if (this.ct != ct)
                Dispatcher.BeginInvoke(new Action(() => this.grdCt.DataSource = ct.DefaultView), System.Windows.Threading.DispatcherPriority.Background);

            ct.DefaultView.Sort = "ngay_ct, so_ct, ma_kh";

            this.ph = ph;
            this.ct = ct;

            // Restores the previously active positions, clamped to the last record. Example: saved
            // index 5 with 3 records left activates index 2. An empty grid gets no active record.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (indexPh >= this.grdPh.Records.Count)
                        indexPh = this.grdPh.Records.Count - 1;
                    if (indexCt >= this.grdCt.Records.Count)
                        indexCt = this.grdCt.Records.Count - 1;
                    if (this.grdPh.Records.Count > 0 && indexPh >= 0)
                        this.grdPh.ActiveRecord = this.grdPh.Records[indexPh];
                    if (this.grdCt.Records.Count > 0 && indexCt >= 0)
                        this.grdCt.ActiveRecord = this.grdCt.Records[indexCt];
                }
                catch (Exception)
                {

                }

            }), System.Windows.Threading.DispatcherPriority.Background);

        }

        /// <summary>
        /// Same filtering as SetSource, but binds and restores the active records synchronously, so
        /// callers can use grdPh.Records immediately. Saved indexes are not clamped here.
        /// </summary>
        public void SetSource2(DataTable ph, DataTable ct)
        {
            int indexPh = 0;
            int indexCt = 0;
            if (this.grdPh.ActiveRecord != null)
                indexPh = this.grdPh.ActiveRecord.Index;
            if (this.grdCt.ActiveRecord != null)
                indexCt = this.grdCt.ActiveRecord.Index;

            if (ph != null && ct != null)
            {
                if (ph.Rows.Count > 0)
                {
                    string temp = StartUp.M_Ma_nt0;
                    foreach (DataRow item in ph.Rows)
                    {
                        if (item["ma_nt"].Equals(temp))
                        {
                            item["ty_gia"] = DBNull.Value;
                            item["ty_giaf"] = DBNull.Value;
                        }
                    }
                    var ma_dvcs = ph.Rows[0]["ma_dvcs"].ToString();
                    var ma_kh = ph.Rows[0]["ma_kh"].ToString();
                    var tk_i = ph.Rows[0]["tk_i"].ToString();
                    var ma_nt = ph.Rows[0]["ma_nt"].ToString().Trim();

                    if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                    {
                        ct.DefaultView.RowFilter = "stt_rec_pn like '" + Stt_rec_hd + "'" + (Stt_rec0 != "" ? (Stt_rec0 == "notRecordActive" ? " and 1 = 0" : " and stt_rec0 like '" + Stt_rec0 + "'") : " and 1=1");
                        if (!chk_Ph)
                        {
                            ct.DefaultView.RowFilter = @" 1=0";
                        }
                    }
                    else
                    {
                        ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk_i, ma_nt, true);
                    }
                }
                else
                {
                    ct.DefaultView.RowFilter = "1=0";
                }
            }

            if (Ss_num == 1)
            {
                if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                {
                    DataRow[] arr_row_hd;
                    arr_row_hd = ct.Select(" stt_rec_pn like '" + Stt_rec_hd + "'" + (Stt_rec0 != "" ? (Stt_rec0 == "notRecordActive" ? " and 1 = 0" : " and stt_rec0 like '" + Stt_rec0 + "'") : " and 1=1"));
                    DataTable tb_hd_ct;
                    if (arr_row_hd.Count() == 0)
                    {
                        tb_hd_ct = ct.Clone();

                    }
                    else
                    {
                        tb_hd_ct = arr_row_hd.CopyToDataTable();
                    }
         

                    Str_so_ct_hd = get_Chuois(tb_hd_ct);
                }

                var pbDVCSCK = StartUp.SysObj.GetOption("M_PB_DVCS_CK").ToString().Trim() != "1";

                if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                {
                    if (Str_so_ct_hd != "")
                    {
                        Str_filter_ph = @"(" + Str_so_ct_hd + @") AND ((" + get_arr_so_ct(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND (ma_gd IN ('2','3','9') OR ma_ct LIKE 'DMO' AND ma_gd LIKE '')";
                        if (!pbDVCSCK && Ma_dvcs_hd != "")
                        {
                            Str_filter_ph += @" AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                        }
                    }
                    else
                    {
                        Str_filter_ph = @"(tk_i like '' AND ma_kh like '') AND ((" + get_arr_so_ct(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND (ma_gd IN ('2','3','9') OR ma_ct LIKE 'DMO' AND ma_gd LIKE '')";
                        if (!pbDVCSCK && Ma_dvcs_hd != "")
                        {
                            Str_filter_ph += @" AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                        }
                    }

                    DataRow[] arr_row;
                    arr_row = ph.Select(Str_filter_ph);
                    DataTable tb_hd_ph;
                    if (arr_row.Count() == 0)
                    {
                        tb_hd_ph = ct.Clone();

                    }
                    else
                    {
                        tb_hd_ph = arr_row.CopyToDataTable();
                    }

                    Str_filter_ph = @"(" + get_Chuois_ph(tb_hd_ph) + @") AND (ma_gd IN ('2','3','9') OR ma_ct LIKE 'DMO' AND ma_gd LIKE '')";
                    if (!pbDVCSCK && Ma_dvcs_hd != "")
                    {
                        Str_filter_ph += @" AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                    }
                    ph.DefaultView.RowFilter = Str_filter_ph;
                    if (ph.DefaultView.ToTable().Rows.Count == 0)
                    {
                        chk_Ph = false;
                    }
                }
                Ss_num++;
            }
            else
            {
                ph.DefaultView.RowFilter = Str_filter_ph;
            }
            if (this.ph != ph)
                this.grdPh.DataSource = ph.DefaultView;
            if (this.ct != ct)
                this.grdCt.DataSource = ct.DefaultView;

            ct.DefaultView.Sort = "ngay_ct, so_ct, ma_kh";

            this.ph = ph;
            this.ct = ct;
            try
            {
                if (this.grdPh.Records.Count > 0 && indexPh >= 0)
                    this.grdPh.ActiveRecord = this.grdPh.Records[indexPh];
                if (this.grdCt.Records.Count > 0 && indexCt >= 0)
                    this.grdCt.ActiveRecord = this.grdCt.Records[indexCt];
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reapplies the sort once grdCt's field layout exists, because loaiPb_Checked needs
        /// FieldLayouts[0].
        /// </summary>
        private void grdCt_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            //Selected loai pb
            if (this.pbHd.IsChecked == true)
            {
                loaiPb_Checked(this.pbHd, null);
            }
            else
            {
                loaiPb_Checked(this.pbTt, null);
            }
        }

        private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only single clicks drill down, and only when DrillDownType is "1" and the
                // clicked element's type passes IsDrilDownControl.
                if (e.ClickCount > 1) return;
                if (LorlaNor.BrowseHelper.DrillDownType != "1") return;
                if (!LorlaNor.BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
                LorlaNor.BrowseHelper.DrillDown(sender as Infragistics.Windows.DataPresenter.XamDataGrid);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Ctrl+A checks every grdPh record, Ctrl+U unchecks them all, and Space without modifiers
        /// toggles the active record's check.
        /// </summary>
        private void grdPh_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        {
                            SelectAll(true);
                        }
                        break;
                    case Key.U:
                        {
                            this.SelectAll(false);
                        }
                        break;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
            {
                this.SelectEntry();
            }
        }

        private void SelectEntry()
        {
            var record = this.grdPh.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;
            var cell = record.Cells["chon"];
            // An unset (null or DBNull) cell becomes false, so the first Space on it leaves the
            // record unchecked and a second press checks it.
            if (cell.Value == null || cell.Value is DBNull)
            {
                cell.Value = false;
            }
            else
            {
                cell.Value = (bool)cell.Value ? false : true;
            }
        }

        // ReSharper restore InconsistentNaming
        void SelectAll(bool tag)
        {
            // Sets "chon" on every top-level grdPh record. Each record must be a DataRecord
            // because rd is used without a null test.
            DataRecord rd;
            for (var i = 0; i < this.grdPh.Records.Count; i++)
            {
                rd = this.grdPh.Records[i] as DataRecord;
                //mark moi STT check = true neu 1 dong ok
                rd.Cells["chon"].Value = tag;
                // EndEditMode then Update pushes the value into the DataRowView, where pb_Click
                // and xoa_Click read "chon".
                rd.Cells["chon"].EndEditMode();
                rd.Update();
            }
        }
    }
}
