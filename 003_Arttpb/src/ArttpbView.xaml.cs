/*
 * Runs a WPF window with two linked grids: grdPh shows rows of the ph table and grdCt shows the ct
 * rows they can be allocated against. SetSource filters both tables, binds their DefaultViews to
 * the grids on the dispatcher and restores the active rows. Activating a grdPh record reloads
 * allocated amounts from the database and recomputes the balances on every ct row. The allocate
 * and delete buttons act either on the active grdPh record or, when the chon column is visible, on
 * each checked record in turn, and all of them go through the one shared PhanBo instance.
 * Ma_ct_hd, Stt_rec_hd, Arr_so_ct_hd and Ma_dvcs_hd change which rows the filters admit, so they
 * must be set before SetSource first runs.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Microsoft.Win32;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace Arttpb
{
    public partial class ArttpbView : Form
    {
        /// <summary>
        /// ph backs grdPh and ct backs grdCt. SetSource assigns both, and grdPh_RecordActivated
        /// rewrites ct's amount and tag columns in place.
        /// </summary>
        DataTable ph, ct;

        /// <summary>
        /// Its Value is set in Form_Loaded to whether StartupBase.M_LAN equals "V".
        /// </summary>
        private CodeValueBindingObject Voucher_Lan0;

        /// <summary>
        /// so_ct values that get_Arr_so_ct_hd turns into an OR filter during the first SetSource.
        /// That call reads the list's Count, so it must be non-null when Ma_ct_hd is not found in
        /// Str_ma_ct_pb.
        /// </summary>
        public List<string> Arr_so_ct_hd;

        public string Ma_dvcs_hd;
        /// <summary>
        /// Tested with string Contains against Ma_ct_hd. A match switches the ct filter from the
        /// single Stt_rec_hd row to GetFilter's customer/account filter. Contains is a substring
        /// test, so "PT1,BC1" or "HD" would also match here.
        /// </summary>
        private string Str_ma_ct_pb = "PT1,BC1,CMO,HD3,HD4,HD5,HD6,PNF,PN2,PK1,HD9";
        public string Ma_ct_hd = "PT1";

        /// <summary>
        /// Every allocate and delete action in this window goes through this one instance.
        /// </summary>
        PhanBo pb = new PhanBo();
        /// <summary>
        /// OR filter that get_Chuois builds from the ct rows matching Stt_rec_hd during the first
        /// SetSource. It stays "" when Ma_ct_hd is found in Str_ma_ct_pb.
        /// </summary>
        private string Str_so_ct_hd = "";
        /// <summary>
        /// Final row filter for ph, built once in SetSource and left on ph.DefaultView.
        /// </summary>
        private string Str_filter_ph = "";
        /// <summary>
        /// Compared with LIKE against ct.stt_rec. A '*' or '%' inside it would act as a wildcard.
        /// </summary>
        public string Stt_rec_hd = "";
        private Style defaultDataRecordCellAreaStyle;
        /// <summary>
        /// Counts SetSource calls. The ph-narrowing block runs only while this is 1, so later
        /// calls, such as from Refresh, skip it.
        /// </summary>
        private int Ss_num = 1;
        /// <summary>
        /// Set false by the first SetSource when the built ph filter leaves no rows. While it is
        /// false, the single-record branch filters ct to "1=0" and shows nothing.
        /// </summary>
        private bool chk_Ph = true;

        /// <summary>
        /// Holds a .NET numeric format string. The default "#,0" groups thousands and shows no
        /// decimals, so 1234567.8 displays as 1,234,568.
        /// </summary>
        public static readonly DependencyProperty M_IP_TIENProperty =
            DependencyProperty.Register("M_IP_TIEN",
            typeof(String), typeof(ArttpbView),
            new UIPropertyMetadata("#,0"));

        public ArttpbView()
        {
            InitializeComponent();
            Width = 960;
            Height = 680;

            // Data rows whose tag column equals "*" get this background. grdPh_RecordActivated
            // sets tag to "*" on ct rows that have a matching cttt20 row.
            SetRowColorByTag("tag", "*", Color.FromRgb(248, 241, 192));

            // Record filtering on grdCt stays on only when system variable M_PBHD_SHOW_FILTER_CT
            // trims to "1". The value is converted with ToString, so it must not be null.
            if (((object)StartupBase.SysObj.GetSysVar("M_PBHD_SHOW_FILTER_CT")).ToString().Trim() != "1") grdCt.FieldSettings.AllowRecordFiltering = false;
        }

        /// <summary>
        /// Shared by both allocation-type radio buttons. pbHd sorts grdCt by ngay_ct then so_ct;
        /// any other button sorts by ngay_dh. grdCt_FieldLayoutInitialized also calls it with null
        /// event args, so e must stay unread. It returns early while grdCt is not yet created.
        /// </summary>
        private void loaiPb_Checked(object sender, RoutedEventArgs e)
        {
            if (grdCt == null) return;
            RadioButton rb = sender as RadioButton;
            // Cleared first so switching buttons replaces the sort rather than stacking new fields
            // onto it.
            grdCt.FieldLayouts[0].SortedFields.Clear();
            if (rb.Name == "pbHd")
            {
                grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_ct", ListSortDirection.Ascending, false));
                grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("so_ct", ListSortDirection.Ascending, false));
            }
            else
                grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_dh", ListSortDirection.Ascending, false));
        }

        public override void EditLanguage()
        {
            base.EditLanguage();

            // Reapplies labels for the current StartupBase.M_LAN after the base class has handled
            // its own part.
            ChangeLanguage(StartupBase.M_LAN);
        }

        /// <summary>
        /// Builds a DataRecordCellArea style with one DataTrigger per ';'-separated value of
        /// ArrValue. Each trigger binds to Record.DataItem.&lt;ColumnTag&gt; and paints the
        /// background. For example, "*;x" yields two triggers, for "*" and for "x". All the
        /// triggers share one Binding and one Setter instance.
        /// </summary>
        public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color)
        {
            // The grid's existing style becomes BasedOn, so its look is kept. When there is none,
            // the Office2k7Blue theme default is used instead.
            defaultDataRecordCellAreaStyle = grdCt.FieldLayoutSettings.DataRecordCellAreaStyle;
            Style dataRecordCellAreaStyle = new Style(typeof(DataRecordCellArea));
            if (this.defaultDataRecordCellAreaStyle == null) dataRecordCellAreaStyle.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            else dataRecordCellAreaStyle.BasedOn = this.defaultDataRecordCellAreaStyle;
            Binding indicatorBinding = new Binding("Record.DataItem." + ColumnTag);
            // Self makes the binding source the cell area itself, whose Record.DataItem is the
            // row's DataRowView.
            indicatorBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            Setter indicatorSetter = new Setter(Control.BackgroundProperty, new SolidColorBrush(color));
            string[] temp = ArrValue.Split(';');
            DataTrigger[] indicatorTrigger = new DataTrigger[temp.Length];
            for (int i = 0; i < temp.Length; i++)
            {
                indicatorTrigger[i] = new DataTrigger();
                indicatorTrigger[i].Binding = indicatorBinding;
                indicatorTrigger[i].Value = temp[i];
                indicatorTrigger[i].Setters.Add(indicatorSetter);
                dataRecordCellAreaStyle.Triggers.Add(indicatorTrigger[i]);
            }
            try
            {
                // A failure here is only logged, and the grid keeps its previous style.
                grdCt.FieldLayoutSettings.DataRecordCellAreaStyle = dataRecordCellAreaStyle;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// F5 and Esc act only without modifiers. The F3, F8 and F4 cases do nothing. Ctrl+Tab
        /// moves focus from grdPh to grdCt and then to Btn_pb. IsFocused is true only when the grid
        /// element itself holds focus, not a cell inside it.
        /// </summary>
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F3:
                        break;
                    case Key.F5:
                        // Uncommitted grdPh edits are discarded, not saved, before the tables are
                        // reloaded.
                        grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        Refresh();
                        break;
                    case Key.F8:
                        break;
                    case Key.Escape:
                        e.Handled = true;
                        Close();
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
                            // When grdCt has no active record, its first record is activated so it
                            // has something to act on after focus moves.
                            if (grdCt.ActiveRecord == null && grdCt.Records.Count > 0)
                                grdCt.ActiveRecord = grdCt.Records[0];
                            grdCt.Focus();
                        }
                        else
                        {
                            if (grdCt.IsFocused)
                                Btn_pb.Focus();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reruns StartUp.CmdQuery and hands its first two tables to SetSource as the new ph and
        /// ct. A null result or fewer than two tables leaves the current data untouched. Because
        /// the tables are new objects, the grids are rebound, but the one-time ph filter is not
        /// rebuilt.
        /// </summary>
        private void Refresh()
        {
            DataSet result = StartupBase.SysObj.ExcuteReader(StartUp.CmdQuery);
            if (result == null || result.Tables.Count < 2) return;
            SetSource(result.Tables[0], result.Tables[1]);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-empty StartUp.Stt_rec hides the chon column and sets its width to 0. pb_Click
            // and xoa_Click test this Visibility to choose between the active record and all
            // checked records.
            if (StartUp.Stt_rec != "")
            {
                grdPh.FieldLayouts[0].Fields["chon"].Visibility = System.Windows.Visibility.Hidden;
                grdPh.FieldLayouts[0].Fields["chon"].Width = new FieldLength(0);
            }

            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // true when StartupBase.M_LAN is "V".
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            Style style = null;

            style = (Style)FindResource("numStyle");

            // Passes the fields back in. They are the same references, so SetSource assigns no new
            // DataSource and reruns only the filters, sort and active-row restore. ph and ct are
            // private, so they must already have been set through the public SetSource.
            SetSource(ph, ct);
            grdPh.Focus();

            ChangeLanguage(StartupBase.M_LAN);

            //Định dạng số
            if (StartUp.Ma_nt == StartUp.M_Ma_nt0)
            {
                // numStyle goes on the amount columns only when StartUp.Ma_nt equals the base
                // currency M_Ma_nt0. Otherwise the columns keep their layout-defined editors.
                grdPh.FieldLayouts[0].Fields["t_tien_nt"].Settings.EditorStyle = style;
                grdPh.FieldLayouts[0].Fields["da_pb"].Settings.EditorStyle = style;
                grdPh.FieldLayouts[0].Fields["tien_chua_pb"].Settings.EditorStyle = style;
                grdCt.FieldLayouts[0].Fields["tien_hd"].Settings.EditorStyle = style;
                grdCt.FieldLayouts[0].Fields["t_tien_dt"].Settings.EditorStyle = style;
                grdCt.FieldLayouts[0].Fields["tien_con_pt0"].Settings.EditorStyle = style;
                grdCt.FieldLayouts[0].Fields["tien_dt"].Settings.EditorStyle = style;
                grdCt.FieldLayouts[0].Fields["tien_con_pt"].Settings.EditorStyle = style;
            }
        }

        /// <summary>
        /// Recomputes the ct rows for the newly active grdPh record. Arttpb-Loadtt returns up to
        /// two tables keyed on their first column. Table 1 supplies t_tien_dt and table 0 supplies
        /// tien_dt, with 0 when a ct row is missing from a table. Then tien_con_pt0 = tien_hd -
        /// t_tien_dt and tien_con_pt = tien_con_pt0 - tien_dt. Example: tien_hd 1000, t_tien_dt 300
        /// and tien_dt 200 give 700 and 500.
        /// </summary>
        private void grdPh_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            JalroTra.BasicGridView grdp = sender as JalroTra.BasicGridView;
            if (grdp.ActiveRecord == null) return;
            DataRecord drv = grdp.ActiveRecord as DataRecord;
            // The filter row of the grid carries no data cells, so it is ignored.
            if (drv is FilterRecord) return;
            string stt_rec = drv.Cells["stt_rec"].Value.ToString();
            string ma_dvcs = drv.Cells["ma_dvcs"].Value.ToString();
            string ma_kh = drv.Cells["ma_kh"].Value.ToString();
            string tk = drv.Cells["tk_i"].Value.ToString();
            string ma_nt = drv.Cells["ma_nt"].Value.ToString();
            // The loop below walks ct.Rows, not the view, so this filter does not limit which rows
            // get recomputed. It is replaced further down.
            ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk, ma_nt, false);

            SqlCommand cmd = new SqlCommand("EXEC [dbo].[Arttpb-Loadtt] @Stt_rec, @Ma_kh, @Tk, @Ma_dvcs");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = ma_kh;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
            DataSet result = (DataSet)StartupBase.SysObj.ExcuteReader(cmd);

            DataRowCollection pb_rows = null;
            if (result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
            {
                // Rows.Find needs a primary key. The first column is the key, matched against each
                // ct row's stt_rec.
                result.Tables[0].PrimaryKey = new DataColumn[] { result.Tables[0].Columns[0] }; //stt_rec
                pb_rows = result.Tables[0].Rows;
            }
            DataRowCollection pb_rows1 = null;
            if (result.Tables.Count > 1 && result.Tables[1].Rows.Count > 0)
            {
                result.Tables[1].PrimaryKey = new DataColumn[] { result.Tables[1].Columns[0] }; //stt_rec
                pb_rows1 = result.Tables[1].Rows;
            }

            decimal ds_dt = 0; //decimal daphan bo
            decimal tien_dt;
            foreach (DataRow row in ct.Rows)
            {
                DataRow dr;
                if (pb_rows1 != null && (dr = pb_rows1.Find(row["stt_rec"])) != null)
                {
                    row["t_tien_dt"] = dr["tien_dt"];
                }
                else
                {
                    row["tien_con_pt"] = row["tien_hd"];
                    row["t_tien_dt"] = 0;
                }
                if (pb_rows != null && (dr = pb_rows.Find(row["stt_rec"])) != null)
                    row["tien_dt"] = dr["tien_dt"];
                else
                    row["tien_dt"] = 0;
                row["tien_con_pt0"] = PhanBo.ToDec(row["tien_hd"])
                                        - PhanBo.ToDec(row["t_tien_dt"]);
                row["tien_con_pt"] = PhanBo.ToDec(row["tien_con_pt0"]) - (tien_dt = PhanBo.ToDec(row["tien_dt"]));

                // Sum of tien_dt over every ct row, including rows hidden by the view filter.
                ds_dt += tien_dt;
            }

            // Example: a single ct row with tien_dt 200 and t_tien_nt 800 gives da_pb 200 and
            // tien_chua_pb 600.
            drv.Cells["da_pb"].Value = ds_dt;
            drv.Cells["tien_chua_pb"].Value = PhanBo.ToDec(drv.Cells["t_tien_nt"].Value) - ds_dt;
            // Marks the recomputed ct values as unchanged, so RowState does not report them as
            // edits.
            ct.AcceptChanges();

            // Same branch as in SetSource. Without a listed Ma_ct_hd, only the Stt_rec_hd row
            // shows, or none once chk_Ph is false.
            if (!Str_ma_ct_pb.Contains(this.Ma_ct_hd) || Ma_ct_hd == "")
            {
                ct.DefaultView.RowFilter = "stt_rec like '" + Stt_rec_hd + "'";
                if (chk_Ph == false) ct.DefaultView.RowFilter = "1 = 0";
            }
            else
            {
                // With tag true, rows that are unmarked and have all three amounts at zero stay
                // hidden.
                ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk, ma_nt, true);

            }

            //xuất hiện * cho các chứng từ đã phân bổ
            try
            {
                // cttt20 rows for the active record tell which ct rows already have an allocation,
                // with its date, time and user. The LEFT JOIN leaves user_name_pb null when the
                // user id has no userinfo row.
                string sql = "SELECT a.stt_rec_tt, a.date_pb, a.time_pb, a.user_id_pb, b.user_name as user_name_pb FROM cttt20 a LEFT JOIN userinfo b ON a.user_id_pb = b.user_id WHERE a.stt_rec = @Stt_rec";

                SqlCommand cmd1 = new SqlCommand(sql);
                cmd1.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
                var ds1 = StartupBase.SysObj.ExcuteReader(cmd1);
                pb_rows = null;
                if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                {
                    // The key is the first selected column, stt_rec_tt, and Find compares it with
                    // each ct row's stt_rec.
                    ds1.Tables[0].PrimaryKey = new DataColumn[] { ds1.Tables[0].Columns[0] }; //stt_rec
                    pb_rows = ds1.Tables[0].Rows;
                }

                DataRow dr1 = null;
                foreach (DataRow row in ct.Rows)
                {
                    if (pb_rows != null && (dr1 = pb_rows.Find(row["stt_rec"])) != null)
                    {
                        // "*" matches the trigger set up in the constructor, so the row is
                        // highlighted.
                        row["tag"] = "*";
                        row["date_pb"] = dr1["date_pb"];
                        row["time_pb"] = dr1["time_pb"];
                        row["user_id_pb"] = dr1["user_id_pb"];
                        row["user_name_pb"] = dr1["user_name_pb"];
                    }
                    else
                    {
                        // Marks and audit columns left from the previously active record are
                        // cleared.
                        row["tag"] = "";
                        row["date_pb"] = DBNull.Value;
                        row["time_pb"] = DBNull.Value;
                        row["user_id_pb"] = DBNull.Value;
                        row["user_name_pb"] = DBNull.Value;
                    }
                }

                if (grdCt.Records.Count > 0) grdCt.ActiveRecord = grdCt.Records[0];
            }
            catch (Exception ex)
            {
                // A failure here only writes to debug output. The amounts computed above are
                // already in place.
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Builds a ct RowFilter from LIKE comparisons. ma_dvcs is included only when
        /// StartUp.M_PB_DVCS_CK is "1". Example with that option off and tag false: ma_kh "A", tk
        /// "B", ma_nt "C" give "ma_kh like 'A' AND tk like 'B' AND ma_nt LIKE 'C'". With tag true,
        /// a row must also be tagged "*" or have a non-zero tien_con_pt0, tien_dt or tien_con_pt.
        /// </summary>
        private string GetFilter(string ma_dvcs, string ma_kh, string tk, string ma_nt, bool tag)
        {
            string filter = "";
            if (StartUp.M_PB_DVCS_CK == "1")
                filter = string.Format("ma_dvcs like '{0}' AND ma_kh like '{1}' AND tk like '{2}' AND ma_nt LIKE '{3}'",
                                            ma_dvcs, ma_kh, tk, ma_nt);
            else
                filter = string.Format("ma_kh like '{0}' AND tk like '{1}' AND ma_nt LIKE '{2}'",
                                            ma_kh, tk, ma_nt);
            if (tag)
                filter += " AND (tag = '*' OR tien_con_pt0 <> 0 OR tien_dt <> 0 OR tien_con_pt <> 0)";
            return filter;
        }

        /// <summary>
        /// With chon hidden, only the active grdPh record is auto-allocated, and the action is
        /// refused when either grid is empty. With chon visible, the checked rows must each pass
        /// PhanBo.CanModify, have no existing allocation per Arttpb-CheckAuto, and get "1" from
        /// Arttpb-Checkhd. Only then are they allocated one by one. StartUp.IsPhanboCheckChon
        /// records which mode ran.
        /// </summary>
        private void pb_Click(object sender, RoutedEventArgs e)
        {
            // Pending edits are discarded, so a checkbox still in edit mode keeps its last
            // committed value.
            grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            if (grdPh.FieldLayouts[0].Fields["chon"].Visibility == System.Windows.Visibility.Hidden)
            {
                StartUp.IsPhanboCheckChon = false;
                if (grdPh.Records.Count == 0 || grdCt.Records.Count == 0)
                {
                    ExMessageBox.Show(-2625, StartupBase.SysObj, "Không có chứng từ để phân bổ!");
                    return;
                }

                if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
                // pbHd selects LoaiPb.HoaDon; otherwise LoaiPb.ThanhToan is used.
                pb.Auto(grdPh.ActiveRecord as DataRecord, grdCt, (this.pbHd.IsChecked == true ? LoaiPb.HoaDon : LoaiPb.ThanhToan));

            }
            else
            {
                // A row whose "chon" value is not a bool, such as DBNull, counts as not
                // selected.
                DataRecord[] drvs = grdPh.Records.Select(a => a as DataRecord)
                                                 .Where(b => ((b.DataItem as DataRowView)["chon"] as bool?) == true)
                                                 .ToArray();
                if (drvs.Length == 0)
                {
                    ExMessageBox.Show(11, StartupBase.SysObj, "Chưa chọn chứng từ!");
                    return;
                }

                // check quyền
                if (drvs.Any(x => !PhanBo.CanModify(x.Cells["stt_rec"].Value.ToString(), x.Cells["ma_ct"].Value.ToString(), "F3")))
                    return;

                // chuỗi các hóa đơn:
                string Sttrec_Hd = String.Join(",", drvs.Select(b => (b.DataItem as DataRowView)["stt_rec"].ToString()).ToArray());

                // Sttrec_Hd holds every checked stt_rec joined with commas, e.g. "A1,B2". A "1"
                // from CheckchonDapb stops the allocation.
                if (CheckchonDapb(Sttrec_Hd))
                {
                    ExMessageBox.Show(-2650, StartupBase.SysObj, "Phải xóa phân bổ của các hóa đơn trước!");
                    return;
                }
                if (!Checkhdpb(drvs))
                {
                    ExMessageBox.Show(-2625, StartupBase.SysObj, "Không có chứng từ để phân bổ!");
                    return;
                }

                StartUp.IsPhanboCheckChon = true;
                Phanbodachon(drvs, 0);
            }
        }

        /// <summary>
        /// Returns true only when the first cell of the first table from Arttpb-CheckAuto trims to
        /// "1". No table or no rows gives false. stt_rec may be a comma-joined list, sent as one
        /// VarChar parameter.
        /// </summary>
        private bool CheckchonDapb(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand("EXEC [dbo].[Arttpb-CheckAuto] @Stt_rec");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            DataSet result = (DataSet)StartupBase.SysObj.ExcuteReader(cmd);
            if (result.Tables.Count == 0 || result.Tables[0].Rows.Count == 0) return false;

            return result.Tables[0].Rows[0][0].ToString().Trim() == "1";
        }

        /// <summary>
        /// Deduplicates the records by trimmed stt_rec, ma_dvcs, ma_kh and tk_i through
        /// PhItemComparer. It then sends one batch that builds #list, runs Arttpb-Checkhd and drops
        /// #list. A local temp table created in the batch stays visible to the procedure it calls.
        /// Returns true only when the first result cell trims to "1".
        /// </summary>
        private bool Checkhdpb(DataRecord[] records)
        {
            var hd = records.Select(x =>
            {
                var r = x.DataItem as DataRowView;
                return new PhItem(r["stt_rec"].ToString().Trim(), r["ma_dvcs"].ToString().Trim(), r["ma_kh"].ToString().Trim(), r["tk_i"].ToString().Trim());
            }).Distinct(new PhItemComparer()).ToArray();

            // SELECT INTO with WHERE 1 = 0 copies cttt30's column types into #list without copying
            // any rows.
            string sql = "SELECT stt_rec, ma_dvcs, ma_kh, tk INTO #list FROM cttt30 WHERE 1 = 0\n";
            // One INSERT per distinct item, indexed by k. For two items the batch uses
            // @Stt_rec0..@Tk0 and @Stt_rec1..@Tk1.
            sql += string.Join("\n", hd.Select((x, k) => string.Format("INSERT INTO #list VALUES(@Stt_rec{0}, @Ma_dvcs{0}, @Ma_kh{0}, @Tk{0})", k)).ToArray());

            sql += "\nEXEC [dbo].[Arttpb-Checkhd]";
            sql += "\nDROP TABLE #list";

            SqlCommand cmd = new SqlCommand(sql);
            // Parameter names must use the same k suffixes as the INSERT lines above.
            for (int k = 0; k < hd.Length; k++)
            {
                cmd.Parameters.Add("@Stt_rec" + k, SqlDbType.VarChar).Value = hd[k].Stt_rec;
                cmd.Parameters.Add("@Ma_dvcs" + k, SqlDbType.VarChar).Value = hd[k].Ma_dvcs;
                cmd.Parameters.Add("@Ma_kh" + k, SqlDbType.VarChar).Value = hd[k].Ma_kh;
                cmd.Parameters.Add("@Tk" + k, SqlDbType.VarChar).Value = hd[k].Tk;
            }
            DataSet result = (DataSet)StartupBase.SysObj.ExcuteReader(cmd);
            if (result.Tables.Count == 0 || result.Tables[0].Rows.Count == 0) return false;

            return result.Tables[0].Rows[0][0].ToString().Trim() == "1";
        }

        /// <summary>
        /// Handles one record per dispatcher step. Each step makes the record the active grdPh
        /// record, runs pb.Auto on it, then queues the next index. Example: three records run steps
        /// 0, 1 and 2, and the call with index 3 ends the chain. That last call clears every check
        /// and shows the completion message. An empty array returns at once without either.
        /// </summary>
        private void Phanbodachon(DataRecord[] records, int index)
        {
            if (records.Length == 0) return;
            if (index >= records.Length)
            {
                SelectAll(false);
                // Queued at Background priority, behind the grid work already waiting on the
                // dispatcher.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ExMessageBox.Show(-2655, StartupBase.SysObj, "Đã phân bổ xong!");
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else
                Dispatcher.BeginInvoke(new Action<DataRecord[], int>((a, i) =>
                {
                    var r = a[i];
                    grdPh.ActiveRecord = r as DataRecord;
                    pb.Auto(grdPh.ActiveRecord as DataRecord, grdCt, (this.pbHd.IsChecked == true ? LoaiPb.HoaDon : LoaiPb.ThanhToan));
                    Phanbodachon(a, i + 1);
                }), records, index);
        }

        /// <summary>
        /// Mirrors pb_Click. With chon hidden, pb.Delete runs on the active record. With chon
        /// visible, the checked rows must already be allocated per CheckchonDapb, the opposite test
        /// to pb_Click, and the user must confirm before Xoadachon deletes them one by one.
        /// </summary>
        private void xoa_Click(object sender, RoutedEventArgs e)
        {
            grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            if (grdPh.FieldLayouts[0].Fields["chon"].Visibility == System.Windows.Visibility.Hidden)
            {
                StartUp.IsPhanboCheckChon = false;
                if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
                pb.Delete(grdPh.ActiveRecord as DataRecord, grdCt);
            }
            else
            {
                var drvs = grdPh.Records.Select(a => a as DataRecord)
                                        .Where(b => ((b.DataItem as DataRowView)["chon"] as bool?) == true)
                                        .ToArray();
                if (drvs.Length == 0)
                {
                    ExMessageBox.Show(12, StartupBase.SysObj, "Chưa chọn chứng từ!");
                    return;
                }

                string Sttrec_Hd = String.Join(",", drvs.Select(b => (b.DataItem as DataRowView)["stt_rec"].ToString()).ToArray());
                if (CheckchonDapb(Sttrec_Hd) == false)
                {
                    ExMessageBox.Show(-2660, StartupBase.SysObj, "Phiếu này chưa được phân bổ!");
                    return;
                }

                // No is the default result, so only an explicit Yes continues.
                if (ExMessageBox.Show(-2665, StartupBase.SysObj, "Có chắc chắn xóa không?", "",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                            == MessageBoxResult.No)
                    return;
                StartUp.IsPhanboCheckChon = true;
                Xoadachon(drvs, 0);
            }
        }

        /// <summary>
        /// Same dispatcher chaining as Phanbodachon, but it uses pb.Delete and ends by clearing the
        /// checks without a message.
        /// </summary>
        private void Xoadachon(DataRecord[] records, int index)
        {
            if (records.Length == 0) return;
            if (index >= records.Length)
            {
                SelectAll(false);
            }
            else
                Dispatcher.BeginInvoke(new Action<DataRecord[], int>((a, i) =>
                {
                    var r = a[i];
                    grdPh.ActiveRecord = r as DataRecord;
                    pb.Delete(grdPh.ActiveRecord as DataRecord, grdCt);
                    Xoadachon(a, i + 1);
                }), records, index);
        }

        /// <summary>
        /// Both grids need a real active record, not a filter row, before the active pair is passed
        /// to pb.F3.
        /// </summary>
        private void pb_f3_Click(object sender, RoutedEventArgs e)
        {
            if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
            if (grdCt.ActiveRecord == null || grdCt.ActiveRecord is FilterRecord) return;
            grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            if (grdPh.ActiveRecord != null && grdCt.ActiveRecord != null)
                pb.F3(grdPh.ActiveRecord as DataRecord, grdCt.ActiveRecord as DataRecord);
        }

        /// <summary>
        /// Same guards as pb_f3_Click, but the active pair goes to pb.F8.
        /// </summary>
        private void xoa_f8_Click(object sender, RoutedEventArgs e)
        {
            if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
            if (grdCt.ActiveRecord == null || grdCt.ActiveRecord is FilterRecord) return;
            grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            if (grdPh.ActiveRecord != null && grdCt.ActiveRecord != null)
                pb.F8(grdPh.ActiveRecord as DataRecord, grdCt.ActiveRecord as DataRecord);
        }

        private void huy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds an OR of groups, one per row, from ct-shaped rows with tk and ma_kh columns, for
        /// filtering ph. Rows ('A','X') and ('B','Y') give "(tk_i like 'A' AND ma_kh like 'X') OR
        /// (tk_i like 'B' AND ma_kh like 'Y')". No rows gives "".
        /// </summary>
        public string get_Chuois(DataTable tb_1)
        {
            string chuoi = "";
            int have = tb_1.Rows.Count;


            for (int i = 0; i < have; i++)
            {
                if (i == have - 1)
                {
                    chuoi = chuoi + "(tk_i like '" + tb_1.Rows[i]["tk"] + "' AND ma_kh like '" + tb_1.Rows[i]["ma_kh"] + "')";
                }
                else
                {
                    chuoi = chuoi + "(tk_i like '" + tb_1.Rows[i]["tk"] + "' AND ma_kh like '" + tb_1.Rows[i]["ma_kh"] + "') OR ";
                }

            }

            return chuoi;
        }

        /// <summary>
        /// Like get_Chuois, but it reads tk_i, ma_kh and so_ct from ph-shaped rows. No rows returns
        /// "1 = 0", which matches nothing.
        /// </summary>
        public string get_Chuois_ph(DataTable tb_1)
        {
            string chuoi = "";
            int have = tb_1.Rows.Count;

            for (int i = 0; i < have; i++)
            {
                if (i == have - 1)
                {
                    chuoi = chuoi + "(tk_i like '" + tb_1.Rows[i]["tk_i"] + "' AND ma_kh like '" + tb_1.Rows[i]["ma_kh"] + "' AND so_ct like '" + tb_1.Rows[i]["so_ct"] + "')";
                }
                else
                {
                    chuoi = chuoi + "(tk_i like '" + tb_1.Rows[i]["tk_i"] + "' AND ma_kh like '" + tb_1.Rows[i]["ma_kh"] + "'  AND so_ct like '" + tb_1.Rows[i]["so_ct"] + "') OR ";
                }

            }
            if (chuoi == "") return "1 = 0";
            else return chuoi;
        }

        /// <summary>
        /// ORs one so_ct LIKE test per list entry. An empty list returns "so_ct like ''", which
        /// matches only empty so_ct.
        /// </summary>
        public string get_Arr_so_ct_hd(List<string> arr_str)
        {
            string array = "";
            int count = arr_str.Count;

            for (int i = 0; i < count; i++)
            {
                if (i == count - 1)
                {
                    array = array + "(so_ct like '" + arr_str[i] + "')";
                }
                else
                {
                    array = array + "(so_ct like '" + arr_str[i] + "') OR ";
                }
            }

            if (array != "") return array;
            else return "so_ct like ''";
        }

        /// <summary>
        /// Saves the active row indexes, filters ct by the first ph row, narrows ph on the first
        /// call only, then binds and restores the active rows through the dispatcher. Null tables
        /// skip the ct filtering, but the later steps still read ct and ph.
        /// </summary>
        public void SetSource(DataTable ph, DataTable ct)
        {
            int indexPh = 0,
                indexCt = 0;
            if (this.grdPh.ActiveRecord != null)
                indexPh = this.grdPh.ActiveRecord.Index;
            if (this.grdCt.ActiveRecord != null)
                indexCt = this.grdCt.ActiveRecord.Index;

            if (ph != null && ct != null)
            {
                if (ph.Rows.Count > 0)
                {
                    string ma_nt0 = StartUp.M_Ma_nt0;
                    foreach (DataRow row in ph.Rows)
                    {
                        // For rows in the base currency M_Ma_nt0, ty_gia and ty_giaf are set to
                        // DBNull.
                        if (row["ma_nt"].Equals(ma_nt0))
                        {
                            row["ty_gia"] = DBNull.Value;
                            row["ty_giaf"] = DBNull.Value;
                        }

                    }
                    // Only the first ph row's values shape the ct filter.
                    string ma_dvcs = ph.Rows[0]["ma_dvcs"].ToString().Trim(),
                           ma_kh = ph.Rows[0]["ma_kh"].ToString().Trim(),
                           tk = ph.Rows[0]["tk_i"].ToString().Trim(),
                           ma_nt = ph.Rows[0]["ma_nt"].ToString().Trim();
                    if (!Str_ma_ct_pb.Contains(this.Ma_ct_hd) || this.Ma_ct_hd == "")
                    {
                        ct.DefaultView.RowFilter = "stt_rec like '" + Stt_rec_hd + "'";
                        if (chk_Ph == false) ct.DefaultView.RowFilter = "1=0";
                    }
                    else
                    {
                        ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk, ma_nt, true);
                    }
                }
                else
                    ct.DefaultView.RowFilter = "1=0";
            }


            // One-time block: the ct rows matching Stt_rec_hd decide which ph rows remain visible.
            if (Ss_num == 1)
            {
                if (!Str_ma_ct_pb.Contains(this.Ma_ct_hd) || this.Ma_ct_hd == "")
                {
                    // CopyToDataTable throws on an empty sequence, so an empty Clone is used when
                    // nothing matches.
                    var tbl_r = ct.Select("stt_rec like '" + Stt_rec_hd + "'");

                    DataTable tb_1 = null;
                    if (tbl_r.Count() == 0)
                        tb_1 = ct.Clone();
                    else
                        tb_1 = tbl_r.CopyToDataTable();
                    Str_so_ct_hd = get_Chuois(tb_1);

                }

                // true when option M_PB_DVCS_CK is not "1". The ma_dvcs IN clause is added only
                // when the option is "1" and Ma_dvcs_hd is non-empty.
                bool kiem_tra_phan_xuong_cac_kh = ((object)StartupBase.SysObj.GetOption("M_PB_DVCS_CK")).ToString().Trim() != "1";


                if (ph.Rows.Count > 0 && (!Str_ma_ct_pb.Contains(this.Ma_ct_hd) || this.Ma_ct_hd == ""))
                {
                    string ma_dvcs_ph = ph.Rows[0]["ma_dvcs"].ToString().Trim();
                    if (Str_so_ct_hd != "")
                    {
                        // AND binds tighter than OR here. A ph row passes when it has a matching
                        // tk_i/ma_kh pair, a ma_gd of 2, 3 or 9, and either tien_chua_pb > 0 or a
                        // listed so_ct with tien_chua_pb = 0.
                        Str_filter_ph = "(" + Str_so_ct_hd + ") AND ((" + get_Arr_so_ct_hd(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND ma_gd IN ('2','3','9')";
                        if (!kiem_tra_phan_xuong_cac_kh && Ma_dvcs_hd != "")
                        {
                            Str_filter_ph = Str_filter_ph + " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                        }
                    }
                    else
                    {
                        // No ct row matched Stt_rec_hd, so only ph rows with empty tk_i and ma_kh
                        // can pass.
                        Str_filter_ph = "(tk_i like '' AND ma_kh like '') AND ((" + get_Arr_so_ct_hd(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND ma_gd IN ('2','3','9')";
                        if (!kiem_tra_phan_xuong_cac_kh && Ma_dvcs_hd != "")
                        {
                            Str_filter_ph = Str_filter_ph + " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
                        }

                    }

                    // When nothing matches, tb_1 is an empty ct clone, and get_Chuois_ph turns it
                    // into "1 = 0".
                    var tbl_1 = ph.Select(Str_filter_ph);
                    DataTable tb_1 = null;
                    if (tbl_1.Count() == 0)
                        tb_1 = ct.Clone();
                    else
                        tb_1 = tbl_1.CopyToDataTable();

                    // Second pass: the filter is rebuilt from the matched rows' tk_i/ma_kh/so_ct
                    // triples. Every ph row sharing a triple shows, whatever its tien_chua_pb.
                    Str_filter_ph = "(" + get_Chuois_ph(tb_1) + ") AND ma_gd IN ('2','3','9')";

                    if (!kiem_tra_phan_xuong_cac_kh && Ma_dvcs_hd != "")


                        Str_filter_ph = Str_filter_ph + " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";

                    ph.DefaultView.RowFilter = Str_filter_ph;

                    // chk_Ph matters only to later ct filtering, such as in grdPh_RecordActivated,
                    // because this call's ct filter was already set above.
                    if (ph.DefaultView.ToTable().Rows.Count == 0)
                    {
                        chk_Ph = false;
                    }
                }
                Ss_num += 1;
            }



            // DataSource is assigned only when the table reference changes. The comparison has to
            // come before the fields are updated below.
            if (this.ph != ph)
                Dispatcher.BeginInvoke(new Action(() => grdPh.DataSource = ph.DefaultView), System.Windows.Threading.DispatcherPriority.Background);
            if (this.ct != ct)
                Dispatcher.BeginInvoke(new Action(() => grdCt.DataSource = ct.DefaultView), System.Windows.Threading.DispatcherPriority.Background);
            ct.DefaultView.Sort = "ngay_ct, so_ct, ma_kh";
            this.ph = ph;
            this.ct = ct;
            // Runs after the queued DataSource assignments. Saved indexes are clamped to the new
            // counts: index 5 with 3 records becomes 2. An empty grid gives -1, and nothing is
            // activated. Exceptions are swallowed.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (indexPh >= grdPh.Records.Count)
                        indexPh = grdPh.Records.Count - 1;
                    if (indexCt >= grdCt.Records.Count)
                        indexCt = grdCt.Records.Count - 1;
                    if (grdPh.Records.Count > 0 && indexPh >= 0)
                        grdPh.ActiveRecord = this.grdPh.Records[indexPh];
                    if (grdCt.Records.Count > 0 && indexCt >= 0)
                        grdCt.ActiveRecord = this.grdCt.Records[indexCt];
                }
                catch (Exception)
                {
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void grdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled so the grid does not also process Esc.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }

        private void grdCt_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Reapplies the sort for whichever radio button is checked once grdCt has a field
            // layout. loaiPb_Checked reads only the button passed as sender.
            if (pbHd.IsChecked == true)
                loaiPb_Checked(pbHd, null);
            else
                loaiPb_Checked(pbTt, null);
        }

        private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only single clicks drill down, and only when DrillDownType is "1" and the
                // clicked element's type qualifies. Any error is logged.
                if (e.ClickCount > 1) return;
                if (BrowseHelper.DrillDownType != "1") return;
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
                BrowseHelper.DrillDown(sender as XamDataGrid);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void grdPh_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A checks every grdPh record, Ctrl+U clears them all, and Space toggles the
            // active record.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)
                    SelectAll(true);
                if (e.Key == Key.U)
                    SelectAll(false);
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Space)
                    SelectEntry();
            }
        }
        private void SelectEntry()
        {
            var dataRecord = grdPh.ActiveRecord as DataRecord;
            if (dataRecord == null || dataRecord.RecordType != RecordType.DataRecord) return;

            Cell chon = dataRecord.Cells["chon"];

            // A null or DBNull chon becomes false rather than true, so an unset cell needs two
            // presses to become checked.
            if (chon.Value == null || (chon.Value is DBNull))
                chon.Value = false;
            else
                chon.Value = !(Boolean)chon.Value;
        }

        /// <summary>
        /// Sets chon on each grdPh record, then ends edit mode and calls Update. This commits the
        /// value to the DataRowView that pb_Click and xoa_Click read through DataItem.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < grdPh.Records.Count; i++)
            {
                var dataRecord = grdPh.Records[i] as DataRecord;
                dataRecord.Cells["chon"].Value = tag;
                dataRecord.Cells["chon"].EndEditMode();
                dataRecord.Update();
            }
        }
    }
}
