/*
 * Drives a two-grid WPF window in which activating a row of the ph table in grdPh loads and
 * filters rows of the ct table in grdCt, then recomputes their amounts from stored-procedure
 * results. SetSource (on load and on F5) and SetSource2 (before an allocation) bind both tables to
 * the grids, build DataView row filters and restore the previously active records. Ss_num,
 * Str_so_ct_hd, Str_filter_ph and chk_Ph carry state from the first binding to later ones, so the
 * ph filter is built at most once. Allocating and removing go through the shared PhanBo instance
 * pb, either for the active grdPh record or, when the chon column is visible, for every ticked
 * record in turn, one dispatcher callback per record. Ct rows whose tag is "*" get a highlight
 * color through a style trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Data;
using System.ComponentModel;
using JalroTra;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.Themes;

namespace Arttpb
{
    public partial class ArttpbView
    {
        /// <summary>
        /// Tables bound to grdPh and grdCt. SetSource compares incoming tables with these to decide
        /// whether to rebind, and Loadct and grdPh_RecordActivated change ct in place. Form_Loaded
        /// passes these fields to SetSource, so ct must be non-null by then, or its
        /// DefaultView.Sort assignment throws.
        /// </summary>
        private DataTable ph, ct;
        CodeValueBindingObject Voucher_Lan0;

        /// <summary>
        /// Its so_ct values are joined by get_Arr_so_ct_hd into an OR chain inside the first ph
        /// filter; an empty list yields so_ct = ''.
        /// </summary>
        public List<string> Arr_so_ct_hd;
        /// <summary>
        /// When non-empty and the M_PB_DVCS_CK option is "1", the first ph filter is limited to
        /// ma_dvcs IN ('value'), with the value placed between the quotes as is.
        /// </summary>
        public string Ma_dvcs_hd;

        /// <summary>
        /// OR chain of (tk_i, ma_kh) pairs built by get_Chuois from the ct rows of Stt_rec_hd. When
        /// it is empty, SetSource switches to the branch that filters on blank tk_i and ma_kh.
        /// </summary>
        private string Str_so_ct_hd;

        /// <summary>
        /// The grid's own cell-area style from before SetRowColorByTag replaced it, used as the
        /// BasedOn of the new style.
        /// </summary>
        private Style defaultDataRecordCellAreaStyle;

        /// <summary>
        /// Forwards to StartUp.CmdQuery, the command that Refresh and Refresh2 run to reload both
        /// tables.
        /// </summary>
        public SqlCommand CmdQuery { set { StartUp.CmdQuery = value; } get { return StartUp.CmdQuery; } }

        private PhanBo pb = new PhanBo();

        /// <summary>
        /// Tested with string.Contains against Ma_ct_hd, which is a substring test. A match selects
        /// the per-customer ct filter from GetFilter; anything else selects the single stt_rec =
        /// Stt_rec_hd filter. Contains("") is true, so an empty Ma_ct_hd has to be routed by the
        /// separate == "" checks.
        /// </summary>
        private string Str_ma_ct_pb = "PT1,BC1,CMO,HD3,HD4,HD5,HD6,PNF,PN2,PK1,HD9";
        public string Ma_ct_hd = "PT1";
        /// <summary>
        /// The ph row filter built on the first SetSource or SetSource2 call and reapplied on every
        /// later call.
        /// </summary>
        private string Str_filter_ph = "";
        public string Stt_rec_hd = "";

        /// <summary>
        /// While this is 1, the next SetSource or SetSource2 call builds Str_so_ct_hd and
        /// Str_filter_ph and then increments it, so later reloads reuse the saved filter.
        /// </summary>
        private int Ss_num = 1;

        /// <summary>
        /// Cleared when the first ph filter leaves no rows. From then on the single-document ct
        /// filter becomes 1 = 0, so grdCt shows nothing.
        /// </summary>
        private bool chk_Ph = true;

        /// <summary>
        /// Default value "#,0" is a .NET numeric format with group separators and no decimal
        /// places.
        /// </summary>
        public static readonly DependencyProperty M_IP_TIENProperty =
            DependencyProperty.Register("M_IP_TIEN", typeof(string), typeof(ArttpbView), new UIPropertyMetadata("#,0"));

        /// <summary>
        /// SetRowColorByTag reads grdCt, so it has to run after InitializeComponent. Record
        /// filtering on grdCt stays on only when system variable M_PBHD_SHOW_FILTER_CT is "1".
        /// </summary>
        public ArttpbView()
        {
            InitializeComponent();
            this.Width = 960;
            this.Height = 680;
			// grdPh_RecordActivated sets tag to "*" on ct rows it finds already allocated, and
			// those rows get this background.
			SetRowColorByTag( "tag", "*", Color.FromRgb(248,241,192) );
            if (StartupBase.SysObj.GetSysVar("M_PBHD_SHOW_FILTER_CT").ToString().Trim() != "1") grdCt.FieldSettings.AllowRecordFiltering = false;
        }

        /// <summary>
        /// Replaces grdCt's sort. pbHd sorts by ngay_ct then so_ct, and any other sender sorts by
        /// ngay_dh. The null check covers calls made before grdCt is assigned.
        /// grdCt_FieldLayoutInitialized calls this with null event args, so e must not be read
        /// here.
        /// </summary>
        private void loaiPb_Checked(object sender, RoutedEventArgs e)
        {
            if (grdCt == null) return;
            RadioButton radio = sender as RadioButton;
            grdCt.FieldLayouts[0].SortedFields.Clear();
            if (radio.Name == "pbHd")
            {
                grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_ct", ListSortDirection.Ascending, false));
                grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("so_ct", ListSortDirection.Ascending, false));
            }
            else
            {
                grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_dh", ListSortDirection.Ascending, false));
            }
        }

        public override void EditLanguage()
        {
            base.EditLanguage();
            ChangeLanguage(StartupBase.M_LAN);
        }

         /// <summary>
         /// Builds a DataRecordCellArea style that paints a record with color when the record's
         /// ColumnTag value equals any entry of the semicolon-separated ArrValue. For example,
         /// "*;X" creates two DataTriggers that share one binding and one setter. The style is
         /// based on the grid's existing style, or on the Office2k7Blue theme style when the grid
         /// has none, so the rest of the look is kept. A failure while assigning the style is
         /// logged through ErrorLog, and the grid keeps its old style.
         /// </summary>
         public void SetRowColorByTag( string ColumnTag, string ArrValue, Color color )
         {
             defaultDataRecordCellAreaStyle = grdCt.FieldLayoutSettings.DataRecordCellAreaStyle;
             Style dataRecordCellAreaStyle = new Style(typeof(DataRecordCellArea));
             if(null == defaultDataRecordCellAreaStyle)
                 dataRecordCellAreaStyle.BasedOn = DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
             else 
                 dataRecordCellAreaStyle.BasedOn = defaultDataRecordCellAreaStyle;

             // Relative to the cell area itself, the path reaches the row's column through
             // Record.DataItem.
             Binding binding = new Binding("Record.DataItem." + ColumnTag);
             binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);

             Setter colorSetter = new Setter(Control.BackgroundProperty, new SolidColorBrush(color));
             string[] Arr = ArrValue.Split(';');
             DataTrigger[] trigger = new DataTrigger[Arr.Length];

             for (int i = 0; i < Arr.Length; i++)
             {
                 trigger[i] = new DataTrigger();
                 trigger[i].Binding = binding;
                 trigger[i].Value = Arr[i];
                 trigger[i].Setters.Add(colorSetter);
                 dataRecordCellAreaStyle.Triggers.Add(trigger[i]);
             }
             
             try
             {
                 grdCt.FieldLayoutSettings.DataRecordCellAreaStyle = dataRecordCellAreaStyle;
             }
             catch (Exception ex)
             {
                 ErrorLog.CatchMessage(ex);
             }
         }

        /// <summary>
        /// Window-level shortcuts. With no modifier, F3 and F8 pass the active records of both
        /// grids to pb.F3 or pb.F8 when both exist, F5 discards any pending grdPh edit and reloads,
        /// and Escape closes the window. Unlike pb_f3_Click, F3 here does not reload first. With
        /// Ctrl, Tab moves focus from grdPh to grdCt, activating its first record if none is
        /// active, and from grdCt to Btn_pb.
        /// </summary>
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            

        if (Keyboard.Modifiers == ModifierKeys.None)
        {
            switch (e.Key)
            {
                case Key.F3:
                    if (grdPh.ActiveRecord != null && grdCt.ActiveRecord != null) pb.F3(grdPh.ActiveRecord as DataRecord, grdCt.ActiveRecord as DataRecord);
                    
                    break;
                case Key.F5:
                    // Discarding edit mode first keeps an uncommitted grdPh cell edit out of the
                    // reload that follows.
                    grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                    Refresh();
                    break;
                case Key.F8:
                    if (grdPh.ActiveRecord != null && grdCt.ActiveRecord != null) pb.F8(grdPh.ActiveRecord as DataRecord, grdCt.ActiveRecord as DataRecord);
                    break;
                case Key.Escape:
                    e.Handled = true;
                    this.Close();
                    break;
                case Key.F4:
                    break;
            }
        }

        if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.Tab:

                        if (grdPh.IsFocused)
                        {
                            if (grdCt.ActiveRecord == null && grdCt.Records.Count > 0) grdCt.ActiveRecord = grdCt.Records[0];
                            grdCt.Focus();
                        } else if (grdCt.IsFocused)
                            Btn_pb.Focus();
                       
                        break;
                }
            }

        }

        /// <summary>
        /// Expects at least two result tables, ph first and ct second. With fewer tables the grids
        /// are left unchanged; otherwise both are rebound through SetSource.
        /// </summary>
        private void Refresh()
        {
            DataSet ds = Sql.ExcuteReader(StartUp.CmdQuery);
            if (ds == null || ds.Tables.Count < 2) return;
            SetSource(ds.Tables[0], ds.Tables[1]);
        }

        /// <summary>
        /// Same as Refresh but goes through SetSource2, which binds synchronously, so pb_Click can
        /// read grdPh.Records as soon as this returns.
        /// </summary>
        private void Refresh2()
        {
            DataSet ds = Sql.ExcuteReader(StartUp.CmdQuery);
            if (ds == null || ds.Tables.Count < 2) return;
            SetSource2(ds.Tables[0], ds.Tables[1]);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-empty StartUp.Stt_rec hides chon with zero width. pb_Click and xoa_Click test
            // this visibility to choose between acting on the active record only and acting on all
            // ticked records.
            if (StartUp.Stt_rec != "")
            {
                grdPh.FieldLayouts[0].Fields["chon"].Visibility = Visibility.Hidden;
                grdPh.FieldLayouts[0].Fields["chon"].Width = new FieldLength(0);
            }


            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            Style numStyle = null;

            numStyle = (Style)FindResource("numStyle");

            // The fields are passed as both arguments, so SetSource finds the same instances and
            // assigns no DataSource; it only applies filters, sort and the active records.
            SetSource(ph, ct);
            grdPh.Focus();
            ChangeLanguage(StartupBase.M_LAN);

            // When StartUp.Ma_nt equals the base currency code M_Ma_nt0, the amount columns of
            // both grids get numStyle as their editor style.
            if (StartUp.Ma_nt == StartUp.M_Ma_nt0)
            {
                grdPh.FieldLayouts[0].Fields["t_tien_nt"].Settings.EditorStyle = numStyle;
                grdPh.FieldLayouts[0].Fields["da_pb"].Settings.EditorStyle = numStyle;
                grdPh.FieldLayouts[0].Fields["tien_chua_pb"].Settings.EditorStyle = numStyle;

                grdCt.FieldLayouts[0].Fields["tien_hd"].Settings.EditorStyle = numStyle;
                grdCt.FieldLayouts[0].Fields["t_tien_dt"].Settings.EditorStyle = numStyle;
                grdCt.FieldLayouts[0].Fields["tien_con_pt0"].Settings.EditorStyle = numStyle;
                grdCt.FieldLayouts[0].Fields["tien_dt"].Settings.EditorStyle = numStyle;
                grdCt.FieldLayouts[0].Fields["tien_con_pt"].Settings.EditorStyle = numStyle;
            }
        }

        /// <summary>
        /// Merges into ct the rows that Arttpb_loadct returns for a customer and account, unless ct
        /// already has a row with the same trimmed ma_kh and tk, compared case-insensitively. This
        /// way each pair is fetched once; ma_dvcs is not part of that check. Merge with
        /// preserveChanges true and MissingSchemaAction.Ignore drops result columns that ct lacks.
        /// If ct has a primary key, incoming rows with the same key update existing rows instead of
        /// being added.
        /// </summary>
        private void Loadct(string ma_kh, string tk,string ma_dvcs)
        {
            if (ct.Rows.Cast<DataRow>().Any(a => ma_kh.Equals(a["ma_kh"].ToString().Trim(), StringComparison.OrdinalIgnoreCase) && tk.Equals(a["tk"].ToString().Trim(), StringComparison.OrdinalIgnoreCase)))
                return;

            var cmdloadct = new SqlCommand("exec Arttpb_loadct @Ma_kh,@Tk,@Ma_dvcs");
            cmdloadct.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = ma_kh;
            cmdloadct.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
            cmdloadct.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
            var ds = Sql.ExcuteReader(cmdloadct);
            if (ds.Tables.Count == 0) return;
            ct.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);
        }

        /// <summary>
        /// Runs on each activation of a real grdPh record and skips filter records. It loads the ct
        /// rows for the record's customer and account, then recomputes amounts on every ct row from
        /// Arttpb-Loadtt and writes the allocated total back into the record. Next it marks the ct
        /// rows that have an allocation entry in cttt20 with tag "*" and copies their allocation
        /// stamp. Last it applies the final ct filter.
        /// </summary>
        private void grdPh_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            DataRecord curR = grd.ActiveRecord as DataRecord;
            if (curR is FilterRecord) return;
            string stt_rec = curR.Cells["stt_rec"].Value.ToString();
            string ma_dvcs = curR.Cells["ma_dvcs"].Value.ToString();
            string ma_kh = curR.Cells["ma_kh"].Value.ToString();
            string tk = curR.Cells["tk_i"].Value.ToString();
            string ma_nt = curR.Cells["ma_nt"].Value.ToString();
            Loadct(ma_kh.Trim(),tk.Trim(),ma_dvcs.Trim());
            // A temporary filter without the tag condition; the method replaces it at the end,
            // once tag and the amounts are set.
            ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk, ma_nt, false);

            var cmd = new SqlCommand("EXEC [dbo].[Arttpb-Loadtt] @Stt_rec, @Ma_kh, @Tk, @Ma_dvcs");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = ma_kh;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
            DataSet ds = Sql.ExcuteReader(cmd);

            DataRowCollection tbHd = null, tbDdh = null;

            // Both result tables are keyed on their first three columns, so Find matches (stt_rec,
            // ma_kh, tk) in that column order. An empty table leaves its lookup null, and every ct
            // row then takes the not-found branch.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0], ds.Tables[0].Columns[1], ds.Tables[0].Columns[2] };
                tbHd = ds.Tables[0].Rows;
            }

            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                ds.Tables[1].PrimaryKey = new DataColumn[] { ds.Tables[1].Columns[0], ds.Tables[1].Columns[1], ds.Tables[1].Columns[2] };
                tbDdh = ds.Tables[1].Rows;
            }

            // Every ct row is recomputed, not only the filtered ones. Example: tien_hd 1000, a
            // second-table tien_dt of 300 and a first-table tien_dt of 200 give t_tien_dt 300,
            // tien_con_pt0 700 and tien_con_pt 500, and 200 is added to t_da_pb.
            Decimal t_da_pb = 0, da_pb;
            foreach (DataRow r in ct.Rows)
            {
                DataRow r0 = null;
                if (tbDdh != null && (r0 = tbDdh.Find(new object[] {r["stt_rec"], r["ma_kh"], r["tk"]})) != null)
                {
                    r["t_tien_dt"] = r0["tien_dt"];
                }
                else
                {
                    r["tien_con_pt"] = r["tien_hd"];
                    r["t_tien_dt"] = 0;
                }

                if (tbHd != null && (r0 = tbHd.Find(new object[] { r["stt_rec"], r["ma_kh"], r["tk"] })) != null)
                    r["tien_dt"] = r0["tien_dt"];
                else
                    r["tien_dt"] = 0;

                r["tien_con_pt0"] = PhanBo.ToDec(r["tien_hd"]) - PhanBo.ToDec(r["t_tien_dt"]);
                r["tien_con_pt"] = PhanBo.ToDec(r["tien_con_pt0"]) - (da_pb = PhanBo.ToDec(r["tien_dt"]));
                t_da_pb += da_pb;
            }
            // Example: t_tien_nt 1000 with a t_da_pb of 200 gives da_pb 200 and tien_chua_pb 800.
            curR.Cells["da_pb"].Value = t_da_pb;
            curR.Cells["tien_chua_pb"].Value = PhanBo.ToDec(curR.Cells["t_tien_nt"].Value) - t_da_pb;
            // Clears the row states so the computed values do not count as pending changes on ct.
            ct.AcceptChanges();

            try
            {
                // Reads the allocation stamp for this stt_rec, customer and account. ma_dvcs joins
                // the WHERE clause only when M_PB_DVCS_CK is "1", but the parameter is always
                // supplied.
                string sCommand = "SELECT a.stt_rec_tt,a.tk, a.ma_kh, a.ma_dvcs, a.date_pb, a.time_pb, a.user_id_pb, b.user_name as user_name_pb "
                + "FROM cttt20 a LEFT JOIN userinfo b ON a.user_id_pb = b.user_id "
                + "WHERE a.stt_rec = @Stt_rec AND a.ma_kh = @Ma_kh AND a.tk = @Tk";

                if (StartUp.M_PB_DVCS_CK == "1") sCommand += " AND a.ma_dvcs = @Ma_dvcs";

                var cmd2 = new SqlCommand(sCommand);
                cmd2.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
                cmd2.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = ma_kh;
                cmd2.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
                cmd2.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                var ds2 = Sql.ExcuteReader(cmd2);

                tbHd = null;
                if (ds2 != null && ds2.Tables.Count > 0 && ds2.Tables[0].Rows.Count > 0)
                {
                    // The key columns here are stt_rec_tt, tk and ma_kh, in that order. That is
                    // why the Find below passes stt_rec, tk, ma_kh, an order different from the
                    // earlier lookups.
                    ds2.Tables[0].PrimaryKey = new DataColumn[] { ds2.Tables[0].Columns[0], ds2.Tables[0].Columns[1], ds2.Tables[0].Columns[2] };
                    tbHd = ds2.Tables[0].Rows;
                }

                DataRow r2 = null;
                foreach (DataRow r in ct.Rows)
                {
                    r2 = tbHd != null ? tbHd.Find(new object[] { r["stt_rec"], r["tk"], r["ma_kh"] }) : null as DataRow;

                    // With M_PB_DVCS_CK set to "1", ma_dvcs must also match. Unmatched rows get an
                    // empty tag and null stamp fields, so marks from a previously activated record
                    // do not carry over.
                    if (r2 != null && (StartUp.M_PB_DVCS_CK != "1" || r2["ma_dvcs"].ToString().Trim().Equals(r["ma_dvcs"].ToString().Trim())))
                    {
                        r["tag"] = "*";
                        r["date_pb"] = r2["date_pb"];
                        r["time_pb"] = r2["time_pb"];
                        r["user_id_pb"] = r2["user_id_pb"];
                        r["user_name_pb"] = r2["user_name_pb"];
                    }
                    else
                    {
                        r["tag"] = "";
                        r["date_pb"] = DBNull.Value;
                        r["time_pb"] = DBNull.Value;
                        r["user_id_pb"] = DBNull.Value;
                        r["user_name_pb"] = DBNull.Value;
                    }
                }

                if (grdCt.Records.Count > 0) grdCt.ActiveRecord = grdCt.Records[0];
            }
            catch (Exception ex) 
            { 
                // A failure here only reaches debug output, and ct rows keep the values the loop
                // had already written.
                System.Diagnostics.Debug.WriteLine(ex.Message); 
            }

            // Same rule as in SetSource: a Ma_ct_hd outside Str_ma_ct_pb shows only Stt_rec_hd's
            // rows, or nothing once chk_Ph is false. Otherwise the per-customer filter with the
            // tag condition applies.
            if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
            {
                ct.DefaultView.RowFilter = "stt_rec = '" + Stt_rec_hd + "'";
                if (!chk_Ph)
                    ct.DefaultView.RowFilter = "1 = 0";
            }
            else
            {
                ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk, ma_nt, true);
            }
        }

        /// <summary>
        /// Builds a DataView row filter on customer, account and currency, and adds ma_dvcs only
        /// when M_PB_DVCS_CK is "1". For example, ma_kh K, tk A and ma_nt N give ma_kh = 'K' AND tk
        /// = 'A' AND ma_nt = 'N'. With tag true, it also keeps only rows that are marked or have a
        /// non-zero tien_con_pt0, tien_dt or tien_con_pt.
        /// </summary>
        string GetFilter(string ma_dvcs, string ma_kh, string tk, string ma_nt, bool tag)
        {
            string filter = "";
            if (StartUp.M_PB_DVCS_CK == "1")
                filter = string.Format("ma_dvcs = '{0}' AND ma_kh = '{1}' AND tk = '{2}' AND ma_nt = '{3}'", ma_dvcs, ma_kh, tk, ma_nt);
            else
                filter = string.Format("ma_kh = '{0}' AND tk = '{1}' AND ma_nt = '{2}'", ma_kh, tk, ma_nt);

            if (tag)
                filter += " AND (tag = '*' OR tien_con_pt0 <> 0 OR tien_dt <> 0 OR tien_con_pt <> 0)";

            return filter;
        }

        /// <summary>
        /// Runs automatic allocation. The type is DoanhThu when pbHd is checked and ThanhToan
        /// otherwise. Ticked records are remembered by their index, and after Refresh2 rebinds they
        /// are looked up again by index, with indices past the new record count dropped. With chon
        /// hidden, only the active record is allocated. Otherwise the ticked records are checked
        /// for rights, existing allocations and eligibility, then allocated one by one.
        /// </summary>
        private void pb_Click(object sender, RoutedEventArgs e)
        {
            // A receipt row whose chon is not a bool, such as DBNull, counts as not selected.
            var records = grdPh.Records.Cast<Record>().Select(a => a as DataRecord).Where(b => ((b.DataItem as DataRowView)["chon"] as bool?) == true).ToArray();
            int[] selectedIndexes = records.Select(record => Array.IndexOf(grdPh.Records.Cast<Record>().ToArray(), record)).ToArray();

            Refresh2();
            records = selectedIndexes.Where(i => i < grdPh.Records.Count).Select(i => grdPh.Records[i] as DataRecord).ToArray();
            grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            if (grdPh.FieldLayouts[0].Fields["chon"].Visibility == Visibility.Hidden)
            {
                StartUp.IsPhanboCheckChon = false;
                if (grdPh.Records.Count == 0 || grdCt.Records.Count == 0)
                {
                    ExMessageBox.Show(-2625, "Không có chứng từ để phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
                pb.Auto(grdPh.ActiveRecord as DataRecord, grdCt, pbHd.IsChecked == true ? LoaiPb.DoanhThu : LoaiPb.ThanhToan);
            }
            else
            {
                if (records.Length == 0)
                {
                    ExMessageBox.Show(11, "Chưa chọn chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Stops without a message of its own if PhanBo.CanModify rejects any ticked record
                // for "F3".
                if (records.Any(x => !PhanBo.CanModify(x.Cells["stt_rec"].Value.ToString(), x.Cells["ma_ct"].Value.ToString(), "F3"))) return;

                // Allocation is refused when Arttpb-CheckAuto reports any ticked record as already
                // allocated.
                if (CheckchonDapb(records))
                {
                    ExMessageBox.Show(-2650, "Phải xóa phân bổ của các hóa đơn trước!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Also refused unless Arttpb-Checkhd answers "1" for the whole set of ticked
                // records.
                if(!Checkhdpb(records))
                {
                    ExMessageBox.Show(-2625, "Không có chứng từ để phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                StartUp.IsPhanboCheckChon = true;
                Phanbodachon(records, 0);
            }

            // Re-activates each remembered index and then the record that was active here. Setting
            // ActiveRecord raises grdPh_RecordActivated, which recomputes da_pb and tien_chua_pb
            // for each record. The callback uses Background priority, while Phanbodachon posts its
            // steps at BeginInvoke's default Normal priority, so the allocation steps run first.
            var curActiveRecord = grdPh.ActiveRecord;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (int index in selectedIndexes)
                    grdPh.ActiveRecord = grdPh.Records[index];

                grdPh.ActiveRecord = curActiveRecord;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Calls Arttpb-CheckAuto once per record with trimmed stt_rec, tk_i and ma_kh, and returns
        /// true as soon as a first result cell is "1". Empty results count as not allocated, and an
        /// empty array returns false.
        /// </summary>
        private bool CheckchonDapb(DataRecord[] records)
        {
            foreach (DataRecord record in records)
            {
                SqlCommand cmd = new SqlCommand("EXEC [dbo].[Arttpb-CheckAuto] @Stt_rec, @tk, @ma_kh");
                cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = (record.DataItem as System.Data.DataRowView)["stt_rec"].ToString().Trim();
                cmd.Parameters.Add("@tk", SqlDbType.Char).Value = (record.DataItem as System.Data.DataRowView)["tk_i"].ToString().Trim();
                cmd.Parameters.Add("@Ma_kh", SqlDbType.Char).Value = (record.DataItem as System.Data.DataRowView)["ma_kh"].ToString().Trim();
                DataSet ds = Sql.ExcuteReader(cmd);
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) continue;
                else if (ds.Tables[0].Rows[0][0].ToString().Trim() == "1") return true;
            }
            return false;
        }

        /// <summary>
        /// Sends every distinct (stt_rec, ma_dvcs, ma_kh, tk_i) tuple, as judged by PhItemComparer,
        /// to Arttpb-Checkhd in one batch. A temp table #list takes cttt30's column types through
        /// SELECT INTO with WHERE 1 = 0, which copies no rows. It is filled with one INSERT per
        /// tuple, read by the procedure and then dropped. Returns true only when the first result
        /// cell is "1".
        /// </summary>
        private bool Checkhdpb(DataRecord[] records) {
            var tbPb = records.Select(x =>
            {
                DataRowView r = x.DataItem as DataRowView;
                return new PhItem(r["stt_rec"].ToString().Trim(), r["ma_dvcs"].ToString().Trim(), r["ma_kh"].ToString().Trim(), r["tk_i"].ToString().Trim());
            }).Distinct(new PhItemComparer()).ToArray();

            string script = @"SELECT stt_rec, ma_dvcs, ma_kh, tk INTO #list FROM cttt30 WHERE 1 = 0
";
            // Single quotes are doubled so each value stays inside its literal. For example, O'K
            // becomes VALUES(..., 'O''K', ...).
            script += string.Join("\n", tbPb.Select(x => string.Format("INSERT INTO #list VALUES('{0}', '{1}', '{2}', '{3}')", x.Stt_rec.Replace("'", "''"), x.Ma_dvcs.Replace("'", "''"), x.Ma_kh.Replace("'", "''"), x.Tk.Replace("'", "''"))).ToArray());

            script += @"
EXEC [dbo].[Arttpb-Checkhd]";

            script += @"
DROP TABLE #list";

            DataSet ds = Sql.ExcuteReader(new SqlCommand(script));
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return false;
            else return ds.Tables[0].Rows[0][0].ToString().Trim() == "1";
        }

        /// <summary>
        /// Allocates the ticked records one per dispatcher callback. Each step activates the
        /// record, which raises grdPh_RecordActivated and loads its ct rows, then runs pb.Auto on
        /// grdCt and posts the next index. Past the last record it clears every chon tick and
        /// queues the completion message at Background priority. An empty array does nothing.
        /// </summary>
        private void Phanbodachon(DataRecord[] records, int index)
        {
            if (records.Length == 0) return;
            if (index >= records.Length)
            {
                SelectAll(false);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ExMessageBox.Show(-2655, "Đã phân bổ xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }), System.Windows.Threading.DispatcherPriority.Background);
                return;
            }

            this.Dispatcher.BeginInvoke(new Action<DataRecord[], int>((a, i) =>
            {
                DataRecord b = a[i];
                grdPh.ActiveRecord = b;
                pb.Auto(grdPh.ActiveRecord as DataRecord, grdCt, pbHd.IsChecked == true ? LoaiPb.DoanhThu : LoaiPb.ThanhToan);
                Phanbodachon(a, i + 1);
            }), records, index);
        }

        /// <summary>
        /// Removes allocations. With chon hidden, pb.Delete runs on the active record. Otherwise
        /// there must be ticked records, CheckchonDapb must find at least one of them allocated,
        /// and the user must answer Yes to the confirmation, whose default button is No. Xoadachon
        /// then deletes each record in turn.
        /// </summary>
        private void xoa_Click(object sender, RoutedEventArgs e)
        {
            grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            if (grdPh.FieldLayouts[0].Fields["chon"].Visibility == Visibility.Hidden)
            {
                StartUp.IsPhanboCheckChon = false;
                if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
                pb.Delete(grdPh.ActiveRecord as DataRecord, grdCt);
            }
            else
            {
                DataRecord[] records = grdPh.Records.Cast<Record>().Select(a => a as DataRecord).Where(b => ((b.DataItem as DataRowView)["chon"] as bool?) == true).ToArray();

                if (records.Length == 0)
                {
                    ExMessageBox.Show(12, "Chưa chọn chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (!CheckchonDapb(records))
                {
                    ExMessageBox.Show(-2660, "Phiếu này chưa được phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    if (ExMessageBox.Show(-2665, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                    StartUp.IsPhanboCheckChon = true;
                    Xoadachon(records, 0);
                }
            }
        }

        /// <summary>
        /// Same chaining as Phanbodachon, but with pb.Delete and no completion message; at the end
        /// it clears every chon tick.
        /// </summary>
        private void Xoadachon(DataRecord[] records, int index)
        {
            if (records.Length == 0) return;
            if (index >= records.Length)
            {
                SelectAll(false);
                return;
            }

            this.Dispatcher.BeginInvoke(new Action<DataRecord[], int>((a, i) =>
            {
                DataRecord b = a[i];
                grdPh.ActiveRecord = b;
                pb.Delete(grdPh.ActiveRecord as DataRecord, grdCt);
                Xoadachon(a, i + 1);
            }), records, index);
        }

        /// <summary>
        /// Needs real active records in both grids. It reloads through Refresh2, then checks both
        /// active records again, because the rebind may leave either grid without one.
        /// </summary>
        private void pb_f3_Click(object sender, RoutedEventArgs e)
        {
            if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
            if (grdCt.ActiveRecord == null || grdCt.ActiveRecord is FilterRecord) return;
            Refresh2();
            grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            if (grdPh.ActiveRecord != null && grdCt.ActiveRecord != null) pb.F3(grdPh.ActiveRecord as DataRecord, grdCt.ActiveRecord as DataRecord);
        }

        /// <summary>
        /// Same checks as pb_f3_Click but without reloading, then removes the allocation between
        /// the two active records through pb.F8.
        /// </summary>
        private void xoa_f8_Click(object sender, RoutedEventArgs e)
        {
            if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
            if (grdCt.ActiveRecord == null || grdCt.ActiveRecord is FilterRecord) return;
            grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            if (grdPh.ActiveRecord != null && grdCt.ActiveRecord != null) pb.F8(grdPh.ActiveRecord as DataRecord, grdCt.ActiveRecord as DataRecord);
        }

        private void huy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Joins each row's tk and ma_kh into (tk_i = '..' AND ma_kh = '..') terms separated by OR,
        /// for filtering ph, so ct's tk is compared with ph's tk_i. Two rows give (tk_i = 'A' AND
        /// ma_kh = 'K1') OR (tk_i = 'B' AND ma_kh = 'K2'). No rows give an empty string.
        /// </summary>
        public String get_Chuois(DataTable tb_1)
        {
            String ssa = "";
            int n = tb_1.Rows.Count;
            for (int i = 0; i < n; i++)
            {
                if (i == n - 1)
                {
                    ssa = ssa + "(tk_i = '" + tb_1.Rows[i]["tk"] + "' AND ma_kh = '" + tb_1.Rows[i]["ma_kh"] + "')";
                }
                else
                {
                    ssa = ssa + "(tk_i = '" + tb_1.Rows[i]["tk"] + "' AND ma_kh = '" + tb_1.Rows[i]["ma_kh"] + "') OR ";
                }
            }
            return ssa;
        }

        /// <summary>
        /// Like get_Chuois, but it reads ph's own tk_i, ma_kh and so_ct, so the saved filter
        /// selects those exact documents by key.
        /// </summary>
        public String get_Chuois_ph(DataTable tb_1)
        {
            String ssa = "";
            int n = tb_1.Rows.Count;
            for (int i = 0; i < n; i++)
            {
                if (i == n - 1)
                {
                    ssa = ssa + "(tk_i = '" + tb_1.Rows[i]["tk_i"] + "' AND ma_kh = '" + tb_1.Rows[i]["ma_kh"] + "' AND so_ct = '" + tb_1.Rows[i]["so_ct"] + "')";
                }
                else
                {
                    ssa = ssa + "(tk_i = '" + tb_1.Rows[i]["tk_i"] + "' AND ma_kh = '" + tb_1.Rows[i]["ma_kh"] + "'  AND so_ct = '" + tb_1.Rows[i]["so_ct"] + "') OR ";
                }
            }

            // With no rows the result matches nothing, so the table's schema is never read
            // in that case.
            if (ssa == "") return "1 = 0";
            else return ssa;
        }

        /// <summary>
        /// Joins the values into (so_ct = '..') terms separated by OR. An empty list gives so_ct =
        /// '', which only rows with a blank so_ct satisfy.
        /// </summary>
        public String get_Arr_so_ct_hd(List<string> arr_str)
        {
            String ssa = "";
            int n = arr_str.Count;
            for (int i = 0; i < n; i++)
            {
                if (i == n - 1)
                {
                    ssa = ssa + "(so_ct = '" + arr_str[i] + "')";
                }
                else
                {
                    ssa = ssa + "(so_ct = '" + arr_str[i] + "') OR ";
                }
            }
            if (ssa != "") return ssa;
            else return "so_ct = ''";
        }

        /// <summary>
        /// Binds ph and ct to the grids, sets their row filters and restores the active record
        /// positions. The ct filter follows the same Ma_ct_hd rule as grdPh_RecordActivated, using
        /// the first ph row's keys until a record is activated. On the first call only, when
        /// Ma_ct_hd is outside Str_ma_ct_pb, it builds the ph filter in stages and saves it.
        /// DataSource assignments and reactivation are posted at Background priority, so they
        /// happen after this returns.
        /// </summary>
        public void SetSource(DataTable ph, DataTable ct)
        {
            // Positions are read before any filter or binding change so they can be restored
            // afterwards.
            int indexPh = 0, indexCt = 0;
            if (grdPh.ActiveRecord != null) indexPh = grdPh.ActiveRecord.Index;
            if (grdCt.ActiveRecord != null) indexCt = grdCt.ActiveRecord.Index;

            if (ph != null && ct != null)
            {
                // With no ph rows, the else branch sets the ct filter to 1=0 and grdCt shows
                // nothing.
                if (ph.Rows.Count > 0)
                {
                    string ma_nt0 = StartUp.M_Ma_nt0;
                    // ty_gia and ty_giaf are set to null on rows whose ma_nt equals
                    // StartUp.M_Ma_nt0.
                    foreach (DataRow r0 in ph.Rows)
                        if (r0["ma_nt"].Equals(ma_nt0))
                        {
                            r0["ty_gia"] = DBNull.Value;
                            r0["ty_giaf"] = DBNull.Value;
                        }

                    string ma_dvcs = ph.Rows[0]["ma_dvcs"].ToString().Trim();
                    string ma_kh = ph.Rows[0]["ma_kh"].ToString().Trim();
                    string tk = ph.Rows[0]["tk_i"].ToString().Trim();
                    string ma_nt = ph.Rows[0]["ma_nt"].ToString().Trim();
                    if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                    {
                        ct.DefaultView.RowFilter = "stt_rec = '" + Stt_rec_hd + "'";
                        if (!chk_Ph)
                            ct.DefaultView.RowFilter = "1=0";
                    }
                    else
                    {
                        ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk, ma_nt, true);
                    }
                }
                else ct.DefaultView.RowFilter = "1=0";
            }

            if (Ss_num == 1)
            {
                if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                {
                    // First stage: the ct rows of Stt_rec_hd give the (tk, ma_kh) pairs in
                    // Str_so_ct_hd.
                    DataRow[] loct_1 = ct.Select("stt_rec = '" + Stt_rec_hd + "'");
                    DataTable table = null;
                    if (loct_1.Count() == 0) table = ct.Clone();
                    else table = loct_1.CopyToDataTable();
                    Str_so_ct_hd = get_Chuois(table);
                }

                // Second stage keeps ph rows with those pairs where so_ct is in Arr_so_ct_hd and
                // tien_chua_pb is 0, or where tien_chua_pb is positive, because AND binds before
                // OR. A row whose so_ct is not listed is therefore dropped at 0 but kept at 50.
                // Rows must also have ma_gd 2, 3 or 9, or be CMO with a blank ma_gd.
                bool M_PB_DVCS_CK = StartupBase.SysObj.GetOption("M_PB_DVCS_CK").ToString().Trim() == "1";
                if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                {
                    if (Str_so_ct_hd != "")
                    {
                        Str_filter_ph = "(" + Str_so_ct_hd + ") AND ((" + get_Arr_so_ct_hd(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND (ma_gd IN ('2','3','9') OR (ma_ct = 'CMO' AND ma_gd = ''))";
                        if (M_PB_DVCS_CK && Ma_dvcs_hd != "")
                        {
                            Str_filter_ph += " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                        }
                    }
                    else
                    {
                        Str_filter_ph = "(tk_i = '' AND ma_kh = '') AND ((" + get_Arr_so_ct_hd(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND (ma_gd IN ('2','3','9') OR (ma_ct = 'CMO' AND ma_gd = ''))";
                        if (M_PB_DVCS_CK && Ma_dvcs_hd != "")
                        {
                            Str_filter_ph += " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                        }
                    }
                    // Third stage turns the selected rows into an explicit (tk_i, ma_kh, so_ct)
                    // chain. The saved filter no longer tests tien_chua_pb, so later reloads keep
                    // showing the same documents after their amounts change.
                    DataRow[] loct_2 = ph.Select(Str_filter_ph);
                    DataTable table2 = null;
                    if (loct_2.Count() == 0) table2 = ct.Clone();
                    else table2 = loct_2.CopyToDataTable();
                    Str_filter_ph = "(" + get_Chuois_ph(table2) + ") AND (ma_gd IN ('2','3','9') OR (ma_ct = 'CMO' AND ma_gd = ''))";
                    if (M_PB_DVCS_CK && Ma_dvcs_hd != "")
                    {
                        Str_filter_ph += " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                    }
                    ph.DefaultView.RowFilter = Str_filter_ph;
                    // An empty result clears chk_Ph, which blanks grdCt from the next
                    // single-document filter on.
                    if (ph.DefaultView.ToTable().Rows.Count == 0)
                    {
                        chk_Ph = false;
                    }
                }


                Ss_num++;
            }
            else ph.DefaultView.RowFilter = Str_filter_ph;

            // Rebinding happens only when a different table instance arrives.
            if (this.ph != ph)
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdPh.DataSource = ph.DefaultView;
                }), System.Windows.Threading.DispatcherPriority.Background);

            if (this.ct != ct)
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdCt.DataSource = ct.DefaultView;
                }), System.Windows.Threading.DispatcherPriority.Background);


            // The sort is set on every call, after the filters.
            ct.DefaultView.Sort = "ngay_ct, so_ct, ma_kh";
            this.ph = ph;
            this.ct = ct;

            // This callback is posted after the DataSource callbacks at the same priority, so it
            // runs after them. Out-of-range indices are clamped to the last record, an empty grid
            // gets no active record, and any exception is ignored.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (indexPh >= grdPh.Records.Count) indexPh = grdPh.Records.Count - 1;
                    if (indexCt >= grdCt.Records.Count) indexCt = grdCt.Records.Count - 1;
                    if (grdPh.Records.Count > 0 && indexPh >= 0) grdPh.ActiveRecord = grdPh.Records[indexPh];
                    if (grdCt.Records.Count > 0 && indexCt >= 0) grdCt.ActiveRecord = grdCt.Records[indexCt];
                } catch (Exception)
                {
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Same filtering and first-call logic as SetSource, but it binds and reactivates
        /// synchronously. In the ma_gd term, CMO AND blank ma_gd has no inner parentheses, yet it
        /// reads the same as in SetSource because AND binds before OR. Indices are not clamped
        /// here: an out-of-range index throws inside the try and is ignored, and the grid keeps
        /// whichever record was active.
        /// </summary>
        public void SetSource2(DataTable ph, DataTable ct)
        {
            int indexPh = 0, indexCt = 0;
            if (grdPh.ActiveRecord != null) indexPh = grdPh.ActiveRecord.Index;
            if (grdCt.ActiveRecord != null) indexCt = grdCt.ActiveRecord.Index;

            if (ph != null && ct != null)
            {
                if (ph.Rows.Count > 0)
                {
                    string ma_nt0 = StartUp.M_Ma_nt0;
                    foreach (DataRow r0 in ph.Rows)
                        if (r0["ma_nt"].Equals(ma_nt0))
                        {
                            r0["ty_gia"] = DBNull.Value;
                            r0["ty_giaf"] = DBNull.Value;
                        }

                    string ma_dvcs = ph.Rows[0]["ma_dvcs"].ToString().Trim();
                    string ma_kh = ph.Rows[0]["ma_kh"].ToString().Trim();
                    string tk = ph.Rows[0]["tk_i"].ToString().Trim();
                    string ma_nt = ph.Rows[0]["ma_nt"].ToString().Trim();
                    if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                    {
                        ct.DefaultView.RowFilter = "stt_rec = '" + Stt_rec_hd + "'";
                        if (!chk_Ph)
                            ct.DefaultView.RowFilter = "1=0";
                    }
                    else
                    {
                        ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk, ma_nt, true);
                    }
                }
                else ct.DefaultView.RowFilter = "1=0";
            }

            if (Ss_num == 1)
            {
                if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                {
                    DataRow[] loct_1 = ct.Select("stt_rec = '" + Stt_rec_hd + "'");
                    DataTable table = null;
                    if (loct_1.Count() == 0) table = ct.Clone();
                    else table = loct_1.CopyToDataTable();
                    Str_so_ct_hd = get_Chuois(table);
                }

                bool M_PB_DVCS_CK = StartupBase.SysObj.GetOption("M_PB_DVCS_CK").ToString().Trim() == "1";
                if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "")
                {
                    if (Str_so_ct_hd != "")
                    {
                        Str_filter_ph = "(" + Str_so_ct_hd + ") AND ((" + get_Arr_so_ct_hd(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND (ma_gd IN ('2','3','9') OR ma_ct = 'CMO' AND ma_gd = '')";
                        if (M_PB_DVCS_CK && Ma_dvcs_hd != "")
                        {
                            Str_filter_ph += " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                        }
                    }
                    else
                    {
                        Str_filter_ph = "(tk_i = '' AND ma_kh = '') AND ((" + get_Arr_so_ct_hd(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND (ma_gd IN ('2','3','9') OR ma_ct = 'CMO' AND ma_gd = '')";
                        if (M_PB_DVCS_CK && Ma_dvcs_hd != "")
                        {
                            Str_filter_ph += " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                        }
                    }
                    DataRow[] loct_2 = ph.Select(Str_filter_ph);
                    DataTable table2 = null;
                    if (loct_2.Count() == 0) table2 = ct.Clone();
                    else table2 = loct_2.CopyToDataTable();
                    Str_filter_ph = "(" + get_Chuois_ph(table2) + ") AND (ma_gd IN ('2','3','9') OR ma_ct = 'CMO' AND ma_gd = '')";
                    if (M_PB_DVCS_CK && Ma_dvcs_hd != "")
                    {
                        Str_filter_ph += " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                    }
                    ph.DefaultView.RowFilter = Str_filter_ph;
                    if (ph.DefaultView.ToTable().Rows.Count == 0)
                    {
                        chk_Ph = false;
                    }
                }
                Ss_num++;
            }
            else ph.DefaultView.RowFilter = Str_filter_ph;

            if (this.ph != ph)
                grdPh.DataSource = ph.DefaultView;

            if (this.ct != ct)
                grdCt.DataSource = ct.DefaultView;

            ct.DefaultView.Sort = "ngay_ct, so_ct, ma_kh";
            this.ph = ph;
            this.ct = ct;

            try
            {
                if (grdPh.Records.Count > 0 && indexPh >= 0) grdPh.ActiveRecord = grdPh.Records[indexPh];
                if (grdCt.Records.Count > 0 && indexCt >= 0) grdCt.ActiveRecord = grdCt.Records[indexCt];
            }
            catch (Exception)
            {
            }
        }

        private void grdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape inside grdCt also closes the window.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }        

        private void grdCt_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Applies the sort of the checked radio button once grdCt's field layout has been
            // created.
            if (pbHd.IsChecked == true) loaiPb_Checked(pbHd, null);
            else loaiPb_Checked(pbTt, null);
        }

        /// <summary>
        /// Reacts to single clicks only. It drills down from the clicked grid when
        /// LorlaNor.BrowseHelper.DrillDownType is "1" and IsDrilDownControl accepts the clicked
        /// element's type; errors are logged through ErrorLog.
        /// </summary>
        private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount > 1) return;
                if (LorlaNor.BrowseHelper.DrillDownType != "1") return;
                if (!LorlaNor.BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
                LorlaNor.BrowseHelper.DrillDown(sender as XamDataGrid);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Ctrl+A ticks and Ctrl+U unticks every grdPh record; Space toggles the tick on the active
        /// one.
        /// </summary>
        private void grdPh_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A) SelectAll(true);
                if (e.Key == Key.U) SelectAll(false);
            }

            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
                SelectEntry();
        }

        /// <summary>
        /// A null or DBNull chon becomes false rather than true, so the first Space on an untouched
        /// row leaves it unticked and the second one ticks it.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord record = grdPh.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;
            Cell checkCell = record.Cells["chon"];
            if (checkCell.Value == null || checkCell.Value is DBNull)
                checkCell.Value = false;
            else
                checkCell.Value = !(bool)checkCell.Value;
        }

        /// <summary>
        /// Ends edit mode and calls Update on each record so the value reaches the underlying row,
        /// where pb_Click and xoa_Click read chon through DataRowView. Only the records that
        /// grdPh.Records holds under the current filter are changed.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < grdPh.Records.Count; i++)
            {
                DataRecord record = grdPh.Records[i] as DataRecord;
                record.Cells["chon"].Value = tag;
                record.Cells["chon"].EndEditMode();
                record.Update();
            }
        }
    }
}
