/*
 * Prepares and sends voucher data to the report grid for printing, previewing and PDF export. The
 * constructor copies StartUpTrans.DsTrans into a private DataSet. It then fills empty tax codes,
 * merges ma_loai "90" lines, adds helper columns and side tables, and hands the set to GridSearch.
 * Form_Loaded binds the form to the print-settings table from StartUpTrans.GetPhIn and adds
 * default settings rows to PhinInfo for vouchers that have none. Each action first saves those
 * settings with SetPhIn, then picks a data source: a report whose nhom_bc is "VcIn" loads data
 * through StartUp, GridSearch.IsSelectedInlt routes through LoadDsSourceInLT, and otherwise the
 * working copy is adjusted in place by hddt and InsertSubRow. The hddt variants swap in e-invoice
 * serial and number and negate amounts of vouchers linked to a sales invoice through stt_rec_hdb,
 * and SortData renumbers the detail lines of each voucher.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmDefine;
using LorlaNor;
using LandeVia;
using SmReport4;
using static SmReport.Report;
using SmVcLib4;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace INSOCTPN4
{
    /// <summary>
    /// Interaction logic for frmIn.xaml
    /// </summary>
    public partial class FrmIn : Form
    {
        /// <summary>
        /// Working copy of StartUpTrans.DsTrans, so sign changes, so_lien and so_ct_goc writes and
        /// renumbering land here and not in the shared set. Its views are filtered to one voucher
        /// at a time, and most handlers treat DefaultView[0] of table 0 as the current voucher.
        /// </summary>
        DataSet dsSource = new DataSet();
        /// <summary>
        /// Line count passed to GridSearch.InsertSubRow and InsertSubRowLT and stored as so03 in
        /// new print-settings rows. It is read from DmctInfo at start and again from txtso_dong
        /// each time an action runs.
        /// </summary>
        int so_dong_in = 1;
        /// <summary>
        /// Trimmed stt_rec values of vouchers whose amounts hddt() has already negated. HashSet.Add
        /// returning false is what blocks a second negation.
        /// </summary>
        HashSet<string> daDaoDau = new HashSet<string>();
        public FrmIn()
        {
            InitializeComponent();
            // Convert.ToInt16 throws if DmctInfo so_dong_in is DBNull or outside the Int16 range.
            // The result is widened to int.
            so_dong_in = Convert.ToInt16(StartUpTrans.DmctInfo["so_dong_in"]);
            GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            GridSearch.XGReport.RecordActivated += XGReport_RecordActivated;
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            GridSearch.PrepairDesignDsSource += GridSearch_PrepairDesignDsSource;
            // For any Loai_ngay_ky other than "0", Form_Loaded sets the signing date, so the date
            // box is made read-only.
            if (StartUpTrans.Loai_ngay_ky != "0") txtNgay_ky.IsEnabled = false;
            string value = Sys.Option["M_VIEW_LT"].ToString().Trim();
            // With M_VIEW_LT "0" the batch-preview button's grid column collapses to width 0. The
            // window narrows by the button's width plus 12 so the other controls keep their size,
            // and IsTabStop false keeps keyboard focus off the hidden button.
            if (value.Equals("0"))
            {
                this.Width -= this.BtnXemLT.Width + 12;
                Grid parentofchild = this.BtnXemLT.Parent as Grid;
                int column = Grid.GetColumn(this.BtnXemLT);
                parentofchild.ColumnDefinitions[column].Width = new GridLength(0);
                this.BtnXemLT.IsTabStop = false;
            }

            if (StartUp.M_MUTI_TAX_HDDT != "1")
            {
                // Unless M_MUTI_TAX_HDDT is "1", the report list drops the SOCTPN4_Nhieuts layout.
                // An existing filter gets the clause with AND, e.g. "x = 1" becomes "x = 1 AND
                // report <> 'SOCTPN4_Nhieuts'".
                if (GridSearch.DefaultFilter == "") GridSearch.DefaultFilter = " report <> 'SOCTPN4_Nhieuts'";
                else GridSearch.DefaultFilter += " AND report <> 'SOCTPN4_Nhieuts'";
            }
            
            


            // DataSet.Copy duplicates schema and rows, so the edits below leave
            // StartUpTrans.DsTrans unchanged. Tax codes are filled and "90" lines merged before
            // CalTax, so the tax step sees the final detail lines.
            dsSource = StartUpTrans.DsTrans.Copy();
            UpdateEmptyTaxCode(dsSource);
            GopDong90(dsSource);
            FrmINSOCTPN4.CalTax(dsSource.Tables[0], dsSource.Tables[1]);
            StartUp.GetDmnt(dsSource);
            // Report helper columns: so_lien is the copy number of a print run (default 1) and
            // so_ct_goc is an integer (default 0). The header also gets ban_sao, and the details
            // get stt, which InsertSubRow and SortData fill.
            DataColumn dcs = new DataColumn("so_lien", typeof(int));
            dcs.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(dcs);
            dcs = new DataColumn("so_ct_goc", typeof(int));
            dcs.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(dcs);
            dcs = new DataColumn("ban_sao", typeof(string));
            dcs.DefaultValue = "";
            dsSource.Tables[0].Columns.Add(dcs);
            dcs = new DataColumn("stt", typeof(string));
            dcs.DefaultValue = "";
            dsSource.Tables[1].Columns.Add(dcs);

            // Both views are narrowed to the voucher that is first in the caller's header view,
            // and the details are sorted by stt_rec0. Every DefaultView[0] read below depends on
            // this filter matching a row.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

            // Side tables for the layout: company name and phone, the seller tax code M_MA_THUE
            // and the current voucher's buyer tax code. CreateTableMST splits each tax code into
            // one character per column.
            dsSource.Tables.Add(CreateTableInfo());
            dsSource.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB"));
            // The buyer code comes from the filtered header view, so it is taken after the row
            // filter above is set; TrimEnd drops trailing padding so no blank character columns
            // are made.
            dsSource.Tables.Add(CreateTableMST(dsSource.Tables[0].DefaultView[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM"));
            CreateFormatMoney(dsSource);

            // The tables are renamed after the side tables are added, so the layout and the
            // "Table"/"Table1" lookups in hddt and SortData find them. command_dieu_chinh later
            // receives the adjustment text from hddt.
            dsSource.Tables[0].TableName = "Table";
            dsSource.Tables[1].TableName = "Table1";
            dsSource.Tables["Table"].Columns.Add("command_dieu_chinh");
            GridSearch.DSource = dsSource;

        }

        /// <summary>
        /// Goes over every row of the set's "table1", not a filtered view, copying t_tien_nt2 and
        /// t_tien2 into the after-discount columns before FrmINSOCTPN4.CalTax2 processes the table.
        /// LoadDsSourceInLT calls it right after loading, before lines are added or signs change.
        /// </summary>
        private void UpdateDataXemLT(DataSet ds)
        {
            DataTable tbl = ds.Tables["table1"];
            foreach (DataRow dr in tbl.Rows)
            {
                dr["t_tien_sau_ck_nt"] = dr["t_tien_nt2"];
                dr["t_tien_sau_ck"] = dr["t_tien2"];
                dr["so_seri"] = dr["so_seri"];
            }
            FrmINSOCTPN4.CalTax2(tbl);
        }
        /// <summary>
        /// Builds a one-row table with one string column per character of the tax code, named m1,
        /// m2 and so on, and pads with empty columns up to m14. For example, "12345" gives m1 "1"
        /// to m5 "5" and m6 to m14 "". A code longer than 14 characters still gets one column per
        /// character and no padding, and an empty code gives fourteen empty columns.
        /// </summary>
        public static DataTable CreateTableMST(string ma_so_thue, string tablename)
        {
            DataTable tbl = new DataTable();
            tbl.TableName = tablename;
            int LenMST = ma_so_thue.Length;
            int i = -1;
            DataColumn dcs = null;
            for (i = 0; i < LenMST; i++)
            {
                dcs = new DataColumn("m" + (i + 1).ToString(), typeof(string));
                dcs.DefaultValue = ma_so_thue.Substring(i, 1);
                tbl.Columns.Add(dcs);
            }
            
            // i keeps the value left by the first loop, so padding starts right after the last
            // character.
            for (; i < 14; i++)
            {
                dcs = new DataColumn("m" + (i + 1).ToString(), typeof(string));
                dcs.DefaultValue = "";
                tbl.Columns.Add(dcs);
            }
            // The values sit in column defaults, so the single NewRow picks them all up.
            DataRow dr = tbl.NewRow();
            tbl.Rows.Add(dr);
            return tbl;
        }

        /// <summary>
        /// One-row table holding the system variable M_Ten_CTY and StartUp.M_PHONE as column
        /// defaults, so the added row carries them.
        /// </summary>
        DataTable CreateTableInfo()
        {
            DataTable tbl = new DataTable();
            tbl.TableName = "TableInfo";
            DataColumn dcs = new DataColumn("M_Ten_CTY", typeof(string));
            dcs.DefaultValue = DalnoLio.StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString();
            tbl.Columns.Add(dcs);
            dcs = new DataColumn("M_PHONE", typeof(string));
            dcs.DefaultValue = StartUp.M_PHONE;
            tbl.Columns.Add(dcs);

            DataRow dr = tbl.NewRow();
            tbl.Rows.Add(dr);
            return tbl;
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable dt = StartUpTrans.GetPhIn();
            DataRow dr = null;
            // With no saved print settings, a default row is built for the current voucher. so01
            // is 0, so02 is the DmctInfo so_lien count (1 when DBNull), so03 is the line count and
            // gc02 comes from ong_ba.
            if (dt.Rows.Count == 0)
            {
                dr = dt.NewRow();
                StartUpTrans.UpdateDefaultPhIn(dr);
                dr["ma_ct"] = StartupBase.Ma_ct;
                dr["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                dr["so01"] = 0;
                dr["so02"] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                dr["so03"] = so_dong_in;
                dr["gc02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"].ToString();
                dt.Rows.Add(dr);
            }
            dr = dt.Rows[0];
            // Signing date by Loai_ngay_ky: "1" takes ngay_lct, "2" takes ngay_ct and "3" takes
            // today's date. Any other value keeps what the row already holds.
            switch (StartUpTrans.Loai_ngay_ky)
            {
                case "1":
                    dr["ngay_ky_phieu"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_lct"];
                    break;
                case "2":
                    dr["ngay_ky_phieu"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                    break;
                case "3":
                    dr["ngay_ky_phieu"] = DateTime.Now.Date;
                    break;
                default:
                    break;
            }
            // so02 is set from DmctInfo on every load, so a value saved earlier in this row is
            // replaced.
            dr["so02"] = StartUpTrans.DmctInfo["so_lien"];
            // The form's inputs bind to this table. The action handlers read it back through
            // DataContext and pass it to SetPhIn.
            this.DataContext = dt;
            // Runs after binding, so that every voucher of DsTrans, not only the current one, has
            // settings for the batch actions.
            UpdateToPhin_Inlt();
            txtctu0.Focus();
        }

        /// <summary>
        /// For each header row of DsTrans (the whole table, not its view) whose trimmed stt_rec is
        /// non-empty and absent from StartUpTrans.PhinInfo, builds a settings row from
        /// PhinInfo.NewRow with the same defaults Form_Loaded uses. Rows that already exist are not
        /// touched.
        /// </summary>
        void UpdateToPhin_Inlt()
        {
            var cols = new string[]
            {
                "stt_rec","ma_ct","so01","so02","so03","gc02","gc03","ngay_ky_phieu","nguoi_lap_phieu"   
            };
            // The inner query lists all PhinInfo keys again for every candidate header row.
            DataRow[] drs = (from x in StartUpTrans.DsTrans.Tables[0].AsEnumerable()
                             where x["stt_rec"].ToString().Trim() != ""
                                   && !(from y in StartUpTrans.PhinInfo.Rows.Cast<DataRow>()
                                        select y["stt_rec"].ToString().Trim()
                                ).Contains(x["stt_rec"].ToString().Trim())
                             select x).Select(new Func<DataRow, DataRow>(
                                 (x) =>
                                 {
                                     DataRow drn = StartUpTrans.PhinInfo.NewRow();
                                     foreach (var col in cols)
                                     {
                                        switch (col)
                                        {
                                            case "stt_rec":
                                                drn[col] = x[col];
                                                break;
                                            case "ma_ct":
                                                drn[col] = StartupBase.Ma_ct;
                                                break;
                                            case "so01":
                                                drn[col] = 0;
                                                break;
                                            case "so02":
                                                drn[col] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                                                break;
                                            case "so03":
                                                drn[col] = so_dong_in;
                                                break;
                                            case "gc02":
                                                drn[col] = x["ong_ba"].ToString();
                                                break;
                                            case "ngay_ky_phieu":
                                                switch (StartUpTrans.Loai_ngay_ky)
                                                    {
                                                        case "1":
                                                            drn["ngay_ky_phieu"] = x["ngay_lct"];
                                                            break;
                                                        case "2":
                                                            drn["ngay_ky_phieu"] = x["ngay_ct"];
                                                            break;
                                                        case "3":
                                                            drn["ngay_ky_phieu"] = DateTime.Now.Date;
                                                            break;
                                                        default:
                                                            break;
                                                }
                                                break;
                                            case "nguoi_lap_phieu":
                                                // The creator name is filled only when the current
                                                // user is flagged La_nguoi_lap_phieu; otherwise the
                                                // column keeps its default.
                                                if (Sys.User.La_nguoi_lap_phieu) drn["nguoi_lap_phieu"] = Sys.User.Comment;
                                                break;
                                            default:
                                                break;
                                        }
                                     }
                                     return drn;
                                 })
                        ).ToArray<DataRow>();
            // Merge with preserveChanges false and MissingSchemaAction.Ignore adds the new rows
            // without altering PhinInfo's columns. Nothing is merged when every voucher already
            // has a row.
            if (drs.Count() > 0) StartUpTrans.PhinInfo.Merge(drs.CopyToDataTable<DataRow>(), false, MissingSchemaAction.Ignore);
        }
        /// <summary>
        /// Runs when a report row becomes active. Non-data records such as group rows are ignored.
        /// </summary>
        private void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (GridSearch.XGReport.ActiveRecord.RecordType != RecordType.DataRecord) return;
            DataRowView dv = (GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;  
            // Batch preview is enabled only for reports with is_rptlt 1.
            BtnXemLT.IsEnabled = Sys.Data.ToInt(dv["is_rptlt"]) == 1;
            
            // The copies box is reset to DmctInfo so_lien on every activation, replacing what the
            // user typed.
            txtlien.Text = StartUpTrans.DmctInfo["so_lien"].ToString().Trim();
        }
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!CheckValid()) return;
            // With per-unit licensing, a voucher whose ma_dvcs differs from the logged-in unit is
            // refused before any setting is saved.
            if (Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The line count and settings are saved first, so every branch below uses what is on
            // screen.
            so_dong_in = (int)txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            if (GridSearch.IsSelectedInlt)
            {
                if(IsPhieuht())
                {
                    // A VcIn report loads its own data through StartUp. UpdateFromPhIn then copies
                    // the settings' gc02 into nguoi_mua_hang of the loaded lines.
                    GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, stt_rec);

                    StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_mua_hang=gc02");
                    
                }
                else LoadDsSourceInLT(stt_rec);
                GridSearch.V_In(1);
                this.Close();
            }
            else if(IsPhieuht())
            {
                // A VcIn report outside the IsSelectedInlt mode gets its data from
                // StartUp.GetPhieuht and prints once.
                GridSearch.DSource = StartUp.GetPhieuht(stt_rec);
                StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0], "nguoi_mua_hang=gc02");
                GridSearch.V_In(1);
                this.Close();
            }
            else
            {
                // Plain print of the working copy. The settings go onto the current header row and
                // hddt applies the e-invoice changes; then the copy loop runs.
                StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_mua_hang=gc02");
                hddt();
                DataRowView dv = (GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
                if (txtlien.Value != null)
                {
                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = Convert.ToInt32(txtlien.Text);
                    int ilien = 1;
                    // The run count is the requested copies divided by the copies one run of the
                    // chosen report yields (its so_lien cell), rounded up. For example, 3
                    // requested on a 2-copy report gives ceil(1.5) = 2 runs, with so_lien 1 and 2,
                    // while 0 requested gives no run. A zero so_lien cell makes the division
                    // infinite, and Convert.ToInt32 throws.
                    int lien = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["so_lien"].Value)));
                    while (ilien <= lien)
                    {
                        dsSource.Tables[0].DefaultView[0]["so_lien"] = ilien;
                        dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                        // InsertSubRow runs before each print, so the numbering and line layout
                        // match the so_lien just written.
                        InsertSubRow();
                        GridSearch.V_In(1);
                        ilien++;
                    }
                }
                // The window closes even when txtlien is empty and nothing was printed.
                this.Close();
            }
        }
        private void InsertSubRow()
        {
            // The layout's after-discount totals are set equal to the plain totals.
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"] = dsSource.Tables[0].DefaultView[0]["t_tien_nt2"];
            dsSource.Tables[0].DefaultView[0]["t_tien_sau_ck"] = dsSource.Tables[0].DefaultView[0]["t_tien2"];
            dsSource.Tables[0].DefaultView[0]["so_seri"] = dsSource.Tables[0].DefaultView[0]["so_seri"];
            int stt_now = 1;
            // GridSearch.InsertSubRow works on the detail table using so_dong_in. Lines then get a
            // running stt in view order, and lines with stt_rec0 "999" get DBNull.
            GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
            stt_now = 1;
            foreach (DataRowView dvr in dsSource.Tables[1].DefaultView)
            {
                if (dvr["stt_rec0"].ToString() == "999")
                    dvr["stt"] = DBNull.Value;
                else
                    dvr["stt"] = stt_now;
                stt_now += 1;
            }
            // SortData then reorders and renumbers the other lines of "Table1", overwriting the
            // stt values set above.
            SortData(dsSource, false);
        }

        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!CheckValid()) return;
            // The unit check here covers the whole grid data source through
            // Checker.IsValidUnit2Print, not just the current row.
            if (!Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            so_dong_in = (int)txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            DataRowView dv = (GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
            // With M_IN_HOI_CK equal to 1 the user must confirm. No is the default answer and
            // cancels the batch.
            if (StartUpTrans.M_IN_HOI_CK == 1)
            {
                if (ExMessageBox.Show(940, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question,  MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }

            if (GridSearch.IsSelectedInlt)
            {
                if (IsPhieuht())
                {
                    // IsSelectedInlt mode loads every voucher of DsTrans in one set
                    // (StartUp.GetSttList) and prints once.
                    GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, StartUp.GetSttList(StartUpTrans.DsTrans));
                    StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0], "nguoi_mua_hang=gc02");
                }
                else LoadDsSourceInLT(StartUp.GetSttList(StartUpTrans.DsTrans));
                GridSearch.V_In(1);
                this.Close();
            }
            else
            {
                // Settings are copied onto the current header row only; other vouchers keep what
                // their rows already hold.
                StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_mua_hang=gc02");
                if (txtlien.Value != null)
                {
                    int i = FrmINSOCTPN4.iRow;
                    int iBan = 1;
                    List<int> lien = new List<int>();
                    // The saved filters bring the working copy back to its single-voucher view
                    // after the loop.
                    string locCt = dsSource.Tables[0].DefaultView.RowFilter;
                    string locCt1 = dsSource.Tables[1].DefaultView.RowFilter;
                    int ban = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["so_lien"].Value)));
                    // The copy number is the outer loop. With vouchers A and B and 2 runs, the
                    // order is A copy 1, B copy 1, A copy 2, B copy 2.
                    while (iBan <= ban)
                    {
                        // For each voucher, taken by table position, both views are narrowed to it
                        // so DefaultView[0] and InsertSubRow act on that voucher.
                        for (int j = 1; j < StartUpTrans.DsTrans.Tables[0].Rows.Count; j++)
                        {
                            string stt_rec = dsSource.Tables[0].Rows[j]["stt_rec"].ToString();
                            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec = '" + stt_rec + "'";
                            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec = '" + stt_rec + "'";
                            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                            // During the first run, each voucher's so_lien from
                            // StartUpTrans.GetSo_lien is gathered into lien.
                            if (iBan == 1) lien.Add(Convert.ToInt32((StartUpTrans.GetSo_lien(GridSearch.XGReport.ActiveRecord as DataRecord, dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString()))));                            
                            // Vouchers with status "3" are not printed.
                            if (dsSource.Tables[0].DefaultView[0]["status"].ToString() != "3")
                            {
                                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                                dsSource.Tables[0].DefaultView[0]["so_lien"] = iBan;
                                InsertSubRow();
                                    GridSearch.V_In(1);
                            }

                        }
                        iBan++;
                    }
                    // The caller's DsTrans views return to the voucher at FrmINSOCTPN4.iRow, and
                    // the working copy returns to its saved filters.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[i]["stt_rec"].ToString() + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[i]["stt_rec"].ToString() + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
                    dsSource.Tables[0].DefaultView.RowFilter = locCt;
                    dsSource.Tables[1].DefaultView.RowFilter = locCt1;
                    dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                }
            }
        }
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click in the report list acts as the preview button.
            BtnXem_Click(sender, e);
        }
        /// <summary>
        /// Previews a single voucher. A VcIn report is handled first, whatever the IsSelectedInlt
        /// mode, and returns right after previewing.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!CheckValid()) return;
            if (Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            so_dong_in = (int)txtso_dong.nValue;
            // Unlike the print path, no copy loop runs here: the data is prepared once and shown
            // once.
            StartUpTrans.SetPhIn(DataContext as DataTable);
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            if (IsPhieuht())
            {
                if (GridSearch.IsSelectedInlt)
                {
                    GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, stt_rec);
                    StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_mua_hang=gc02");
                }
                else
                {
                    GridSearch.DSource = StartUp.GetPhieuht(stt_rec);
                    StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0], "nguoi_mua_hang=gc02");
                }

                GridSearch.V_Xem();
                return;
            }

            // IsSelectedInlt mode previews through LoadDsSourceInLT and V_XemLT. Plain mode
            // prepares the working copy as a single print does.
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceInLT(stt_rec);
                GridSearch.V_XemLT(StartupBase.Ma_ct);
            }
            else
            {
                StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_mua_hang=gc02");
                // hddt runs before so_ct_goc and InsertSubRow, so the lines it negates are the
                // ones that are numbered.
                hddt();
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                InsertSubRow();
                GridSearch.V_Xem();
            }
        }
        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsFocusWithin is checked so that moving between parts of the editor does not count
            // as leaving it.
            if (!txtctu0.IsFocusWithin)
            {
                // An empty value becomes 0, so writing the box's text into the integer so_ct_goc
                // column later gets a number.
                if (Convert.ToString(txtctu0.Value) == "") txtctu0.Value = 0;

            }
        }

        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtlien.IsFocusWithin)
            {
                // An empty copies value becomes 0, which makes the print loops run zero times.
                if (Convert.ToString(txtlien.Value) == "") txtlien.Value = 0;

            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is exported when the working copy's header view is empty.
            if (dsSource.Tables[0].DefaultView.Count <= 0) return;
            if (!CheckValid()) return;
            if (Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            so_dong_in = (int)txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            // The file path is taken from the current voucher row before the data is prepared. It
            // is passed to V_XuatPdf together with this window's handle.
            var savedpath = StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);
            var handle = new WindowInteropHelper(this).Handle;
            var stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

            if (GridSearch.IsSelectedInlt)
            {
                if (IsPhieuht())
                {
                    GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, stt_rec);
                    StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_mua_hang=gc02");
                }
                else LoadDsSourceInLT(stt_rec);
            }                
            else StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_mua_hang=gc02");
            
            // hddt and InsertSubRow act on the working copy whichever branch ran above. They run
            // once, with no copy loop.
            hddt();
            InsertSubRow();
            GridSearch.V_XuatPdf(savedpath, handle);
        }

        void hddt()
        {
            DataRowView dv = (GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
            // Changes apply only when the chosen report's is_hddt is not "1" and the M_SD_HDDT
            // option is not "0".
            if (!(dv["is_hddt"].ToString().Equals("1")) && !(Sys.Option.M_SD_HDDT.Trim().Equals("0")))
            {
                // A voucher with sd_hddt_yn "0" returns here, before AcceptChanges, with nothing
                // changed.
                if (dsSource.Tables["Table"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0")) return;
                //Thay the ky hieu hoa don moi 
                if (dsSource.Tables["Table"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != String.Empty)
                    dsSource.Tables["Table"].DefaultView[0]["so_seri"] = dsSource.Tables["Table"].DefaultView[0]["so_seri_hddt"].ToString();
                //Thay the so ct moi so voi hoa don
                if (dsSource.Tables["Table"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != String.Empty)
                    dsSource.Tables["Table"].DefaultView[0]["so_ct"] = dsSource.Tables["Table"].DefaultView[0]["so_ct_hddt"].ToString();
                // The first detail line in view order that has an stt_rec_hdb supplies the linked
                // invoice key; later lines are not checked.
                string stt_rec0 = "";
                for (int i = 0; i < dsSource.Tables["Table1"].DefaultView.Count; i++)
                {
                    if (!String.IsNullOrEmpty(dsSource.Tables["Table1"].DefaultView[i]["stt_rec_hdb"].ToString().Trim()))
                    {
                        stt_rec0 = dsSource.Tables["Table1"].DefaultView[i]["stt_rec_hdb"].ToString().Trim();
                        break;
                    }
                }
                // A detail line linked to a sales invoice (stt_rec_hdb) makes the voucher a
                // reduction of that invoice. Header totals and line quantities, amounts and taxes
                // change sign, e.g. t_tien2 1500000 becomes -1500000. Each voucher is changed
                // only once per load; later calls leave it as it is.
                if (stt_rec0 != String.Empty && daDaoDau.Add(dsSource.Tables["Table"].DefaultView[0]["stt_rec"].ToString().Trim()))
                {
                    string[] columns = new string[] { "t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt", "t_thuefree", "t_thue0", "t_thue5", "t_thue8",
                "t_thue10","t_tien_sau_ck_nt", "t_tien_sau_ck", "t_tien_hangfree", "t_tien_hang0", "t_tien_hang5", "t_tien_hang8", "t_tien_hang10", "t_thanh_toanfree",
                 "t_thanh_toan0", "t_thanh_toan5", "t_thanh_toan8", "t_thanh_toan10", "t_thuefree_nt", "t_thue0_nt", "t_thue5_nt",
                "t_thue8_nt","t_thue10_nt", "t_tien_hangfree_nt", "t_tien_hang0_nt", "t_tien_hang5_nt", "t_tien_hang8_nt", "t_tien_hang10_nt", "t_thanh_toanfree_nt", "t_thanh_toan0_nt",
                 "t_thanh_toan5_nt", "t_thanh_toan8_nt","t_thanh_toan10_nt"};
                    // Header totals pass through ParseDecimal, so a DBNull or non-numeric total
                    // becomes 0.
                    foreach (string col in columns)
                        dsSource.Tables[0].DefaultView[0][col] = -ParseDecimal(dsSource.Tables[0].DefaultView[0][col], 0);


                    foreach (DataRowView dv1 in dsSource.Tables["Table1"].DefaultView)
                    {
                        decimal sl;
                        // When parsing fails, decimal.TryParse sets the out value to 0 and the
                        // ternary keeps it. So an empty or DBNull quantity becomes 0, and 4
                        // becomes -4.
                        dv1["so_luong"] = (decimal.TryParse(dv1["so_luong"].ToString().Trim(), out sl) ? -sl : sl);
                        decimal tien2;
                        dv1["tien2"] = (decimal.TryParse(dv1["tien2"].ToString().Trim(), out tien2) ? -tien2 : tien2);
                        decimal tien_nt2;
                        dv1["tien_nt2"] = (decimal.TryParse(dv1["tien_nt2"].ToString().Trim(), out tien_nt2) ? -tien_nt2 : tien_nt2);
                        decimal thue;
                        dv1["thue"] = (decimal.TryParse(dv1["thue"].ToString().Trim(), out thue) ? -thue : thue);
                        decimal thue_nt;
                        dv1["thue_nt"] = (decimal.TryParse(dv1["thue_nt"].ToString().Trim(), out thue_nt) ? -thue_nt : thue_nt);
                    }
                                        
                    // The linked invoice's number, form, serial and date come from
                    // StartUp.getInforHddt. DateTime.Parse uses the current culture and throws on
                    // text it can't read.
                    DataTable tb = StartUp.getInforHddt(stt_rec0);  
                    string InvoiceHD = tb.DefaultView[0]["so_ct_hddt"].ToString().Trim();  
                    string InvoiceForm = tb.DefaultView[0]["mau_hddt"].ToString().Trim();  
                    string SerialHD = tb.DefaultView[0]["so_seri_hddt"].ToString().Trim();  
                    DateTime ngay_hd = DateTime.Parse(tb.DefaultView[0]["ngay_ct"].ToString());  
                    // Builds the adjustment text with a two-digit day and month and a four-digit
                    // year. It is stored upper-cased in command_dieu_chinh only when
                    // tinh_trang_hddt is "2".
                    string sCommand = "Điều chỉnh giảm cho hóa đơn số " + InvoiceHD + ", Mẫu " + InvoiceForm + ", Ký hiệu: " + SerialHD + ", Ngày " + ngay_hd.Day.ToString("00") + " Tháng " + ngay_hd.Month.ToString("00") + " Năm " + ngay_hd.Year.ToString("0000");  
                    if (!((dsSource.Tables["Table"].DefaultView[0]["sd_hddt_yn"].ToString().Trim()).Equals("0")) && ((dsSource.Tables["Table"].DefaultView[0]["tinh_trang_hddt"].ToString().Trim()).Equals("2")))  
                        dsSource.Tables["Table"].DefaultView[0]["command_dieu_chinh"] = sCommand.ToUpper();  
                    
                }
                // AcceptChanges marks the edited header rows unchanged, so the serial swap and
                // sign change no longer show as pending edits.
                dsSource.Tables["Table"].AcceptChanges();
            }
        }
        /// <summary>
        /// Same steps as hddt() on a given set, but nothing records which vouchers were already
        /// negated, so each call negates again. ExportPDT_LT builds a fresh set for every voucher,
        /// so each set is negated once.
        /// </summary>
        void hddt(DataSet ds)
        {
            DataRowView dv = (GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
            if (!(dv["is_hddt"].ToString().Equals("1")) && !(Sys.Option.M_SD_HDDT.Trim().Equals("0")))
            {
                if (ds.Tables["Table"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0")) return;
                //Thay the ky hieu hoa don moi 
                if (ds.Tables["Table"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != String.Empty)
                    ds.Tables["Table"].DefaultView[0]["so_seri"] = ds.Tables["Table"].DefaultView[0]["so_seri_hddt"].ToString();
                //Thay the so ct moi so voi hoa don
                if (ds.Tables["Table"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != String.Empty)
                    ds.Tables["Table"].DefaultView[0]["so_ct"] = ds.Tables["Table"].DefaultView[0]["so_ct_hddt"].ToString();
                string stt_rec0 = "";
                for (int i = 0; i < ds.Tables["Table1"].DefaultView.Count; i++)
                {
                    if (!String.IsNullOrEmpty(ds.Tables["Table1"].DefaultView[i]["stt_rec_hdb"].ToString().Trim()))
                    {
                        stt_rec0 = ds.Tables["Table1"].DefaultView[i]["stt_rec_hdb"].ToString().Trim();
                        break;
                    }
                }
                // Unlike hddt(), there is no daDaoDau check, so a linked voucher is negated on
                // every call.
                if (stt_rec0 != String.Empty)
                {
                    string[] columns = new string[] { "t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt", "t_thuefree", "t_thue0", "t_thue5", "t_thue8",
                "t_thue10","t_tien_sau_ck_nt", "t_tien_sau_ck", "t_tien_hangfree", "t_tien_hang0", "t_tien_hang5", "t_tien_hang8", "t_tien_hang10", "t_thanh_toanfree",
                 "t_thanh_toan0", "t_thanh_toan5", "t_thanh_toan8", "t_thanh_toan10", "t_thuefree_nt", "t_thue0_nt", "t_thue5_nt",
                "t_thue8_nt","t_thue10_nt", "t_tien_hangfree_nt", "t_tien_hang0_nt", "t_tien_hang5_nt", "t_tien_hang8_nt", "t_tien_hang10_nt", "t_thanh_toanfree_nt", "t_thanh_toan0_nt",
                 "t_thanh_toan5_nt", "t_thanh_toan8_nt","t_thanh_toan10_nt"};
                    foreach (string col in columns)
                        ds.Tables[0].DefaultView[0][col] = -ParseDecimal(ds.Tables[0].DefaultView[0][col], 0);
                    foreach (DataRowView dv1 in ds.Tables["Table1"].DefaultView)
                    {
                        decimal so_luong;
                        dv1["so_luong"] = (decimal.TryParse(dv1["so_luong"].ToString().Trim(), out so_luong) ? -so_luong : so_luong);
                        decimal tien2;
                        dv1["tien2"] = (decimal.TryParse(dv1["tien2"].ToString().Trim(), out tien2) ? -tien2 : tien2);
                        decimal tien_nt2;
                        dv1["tien_nt2"] = (decimal.TryParse(dv1["tien_nt2"].ToString().Trim(), out tien_nt2) ? -tien_nt2 : tien_nt2);
                        decimal thue;
                        dv1["thue"] = (decimal.TryParse(dv1["thue"].ToString().Trim(), out thue) ? -thue : thue);
                        decimal thue_nt;
                        dv1["thue_nt"] = (decimal.TryParse(dv1["thue_nt"].ToString().Trim(), out thue_nt) ? -thue_nt : thue_nt);
                    }
                    DataTable tb = StartUp.getInforHddt(stt_rec0);
                    string InvoiceHD = tb.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                    string InvoiceForm = tb.DefaultView[0]["mau_hddt"].ToString().Trim();
                    string SerialHD = tb.DefaultView[0]["so_seri_hddt"].ToString().Trim();
                    DateTime ngay_hd = DateTime.Parse(tb.DefaultView[0]["ngay_ct"].ToString());
                    string sCommand = "Điều chỉnh giảm cho hóa đơn số " + InvoiceHD + ", Mẫu " + InvoiceForm + ", Ký hiệu: " + SerialHD + ", Ngày " + ngay_hd.Day.ToString("00") + " Tháng " + ngay_hd.Month.ToString("00") + " Năm " + ngay_hd.Year.ToString("0000");
                    if (!((ds.Tables["Table"].DefaultView[0]["sd_hddt_yn"].ToString().Trim()).Equals("0")) && ((ds.Tables["Table"].DefaultView[0]["tinh_trang_hddt"].ToString().Trim()).Equals("2")))
                        ds.Tables["Table"].DefaultView[0]["command_dieu_chinh"] = sCommand.ToUpper();

                }
                ds.Tables["Table"].AcceptChanges();
            }
        }
        /// <summary>
        /// Works row by row on one flat table, table1 from GetDsSourceLT, where header totals and
        /// line values share a row. Each row with sd_hddt_yn not "0" gets the e-invoice serial and
        /// number. When its voucher is linked to an invoice, the row's values are also negated and
        /// the adjustment text is set.
        /// </summary>
        void hddtLT(DataSet ds, string table_name)
        {
            DataRowView dv = (GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
            if (!(dv["is_hddt"].ToString().Equals("1")) && !(Sys.Option.M_SD_HDDT.Trim().Equals("0")))
            {
                // The column is added on demand because the loaded table may not carry it.
                if (!ds.Tables[table_name].Columns.Contains("command_dieu_chinh")) ds.Tables[table_name].Columns.Add("command_dieu_chinh");

                for (int i = 0; i < ds.Tables[table_name].Rows.Count; i++)
                {
                    DataRow row = ds.Tables[table_name].Rows[i];
                    string stt_rec = row["stt_rec"].ToString().Trim();
                    if (!row["sd_hddt_yn"].ToString().Trim().Equals("0"))
                    {
                        //Thay the ky hieu hoa don moi
                        if (row["so_seri_hddt"].ToString().Trim() != String.Empty)
                            row["so_seri"] = row["so_seri_hddt"].ToString();
                        if (row["so_ct_hddt"].ToString().Trim() != String.Empty)
                            row["so_ct"] = row["so_ct_hddt"].ToString();
                        string stt_rec0 = "";
                        // The link is looked up across the whole table by stt_rec. Every row of a
                        // voucher is negated when any of its rows has stt_rec_hdb, not only the
                        // linked row.
                        var rows1 = from r in ds.Tables[table_name].AsEnumerable()
                                    where r["stt_rec"].ToString().Trim() == stt_rec && !String.IsNullOrEmpty(r["stt_rec_hdb"].ToString().Trim())
                                    select r;
                        if (rows1.Count() != 0)
                            stt_rec0 = rows1.ToList<DataRow>()[0]["stt_rec_hdb"].ToString().Trim();

                        if (stt_rec0 != String.Empty)
                        {
                            string[] columns = new string[] { "t_tien2", "t_tien_nt2", "t_thue", "t_thue_nt", "t_tt", "t_tt_nt", "t_thuefree", "t_thue0", "t_thue5", "t_thue8",
                "t_thue10","t_tien_sau_ck_nt", "t_tien_sau_ck", "t_tien_hangfree", "t_tien_hang0", "t_tien_hang5", "t_tien_hang8", "t_tien_hang10", "t_thanh_toanfree",
                 "t_thanh_toan0", "t_thanh_toan5", "t_thanh_toan8", "t_thanh_toan10", "t_thuefree_nt", "t_thue0_nt", "t_thue5_nt",
                "t_thue8_nt","t_thue10_nt", "t_tien_hangfree_nt", "t_tien_hang0_nt", "t_tien_hang5_nt", "t_tien_hang8_nt", "t_tien_hang10_nt", "t_thanh_toanfree_nt", "t_thanh_toan0_nt",
                 "t_thanh_toan5_nt", "t_thanh_toan8_nt","t_thanh_toan10_nt","so_luong","tien2","tien_nt2","thue","thue_nt"};
                            string[] columns_2 = new string[] { "gia2","gia_nt2", "tien2", "tien_nt2", "thue", "thue_nt"};
                            foreach (string column in columns)
                            {
                                // For columns listed in columns_2, a DBNull stays DBNull. Other
                                // columns are negated through ParseDecimal, so a DBNull there
                                // becomes 0. For example, tien2 DBNull stays DBNull, t_tien2
                                // DBNull becomes 0 and thue 10 becomes -10.
                                if(!columns_2.Any(x=>x==column) || row[column] != DBNull.Value)
                                    row[column] = -ParseDecimal(row[column], 0);
                            }

                            DataTable tb = StartUp.getInforHddt(stt_rec0);
                            string InvoiceHD = tb.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                            string InvoiceForm = tb.DefaultView[0]["mau_hddt"].ToString().Trim();
                            string SerialHD = tb.DefaultView[0]["so_seri_hddt"].ToString().Trim();
                            DateTime ngay_hd = DateTime.Parse(tb.DefaultView[0]["ngay_ct"].ToString());
                            string sCommand = "Điều chỉnh giảm cho hóa đơn số " + InvoiceHD + ", Mẫu " + InvoiceForm + ", Ký hiệu: " + SerialHD + ", Ngày " + ngay_hd.Day.ToString("00") + " Tháng " + ngay_hd.Month.ToString("00") + " Năm " + ngay_hd.Year.ToString("0000");
                            if (!((row["sd_hddt_yn"].ToString().Trim()).Equals("0")) && ((row["tinh_trang_hddt"].ToString().Trim()).Equals("2")))
                                row["command_dieu_chinh"] = sCommand.ToUpper();
                        }
                    }
                }
                // Commits the swaps and sign changes of every row in one step.
                ds.Tables[table_name].AcceptChanges();
            }
        }
        /// <summary>
        /// Reads the value's text as a decimal. decimal.TryParse writes 0 to result when parsing
        /// fails, so "", DBNull and non-numeric text give 0. Every caller here passes 0 as
        /// defaultvalue.
        /// </summary>
        private static decimal ParseDecimal(object value, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse(value.ToString().Trim(), out result);
            return result;
        }
        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            ExportPDT_LT();
        }

        /// <summary>
        /// Builds a file prefix "yyyyMMdd_ma_qs_so_ct" from ngay_ct, the trimmed ma_qs and the
        /// trimmed so_ct, then passes it through SysFunc.DeleteSpecialCharacter. Convert.ToDateTime
        /// throws when ngay_ct is DBNull.
        /// </summary>
        public string GetFilePDFName(DataRow dr)
        {
            string filePrefixName = "";
            filePrefixName = string.Format("{0}_{1}_{2}", Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"), dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());
            return SysFunc.DeleteSpecialCharacter(filePrefixName);
        }
        /// <summary>
        /// Exports only when a folder is picked and, with M_IN_HOI_CK "1", the user confirms; the
        /// window closes in every case. Vouchers with status "3" are skipped. So are e-invoice
        /// vouchers (sd_hddt_yn not "0") whose ma_dvcs differs from the first DmdvcsInfo row.
        /// </summary>
        public void ExportPDT_LT()
        {
            if (!CheckValid()) return;
            bool isSuccess = false;
            string savedpath = "";
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            so_dong_in = (int)txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            DataRowView dv = (GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
            var handle = new WindowInteropHelper(this).Handle;
            bool hoi_ck = Sys.Option.M_IN_HOI_CK == "1";
            {
                // Without the M_IN_HOI_CK option the prompt is skipped; with it, only Yes goes on.
                if (!hoi_ck || ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    #region //Chon Folder
                    // The WinForms folder dialog opens at My Computer. Cancelling leaves isSuccess
                    // false, so no open-folder prompt follows.
                    using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        folderBrowserDialog1.RootFolder = Environment.SpecialFolder.MyComputer;
                        System.Windows.Forms.DialogResult result = folderBrowserDialog1.ShowDialog();

                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            savedpath = folderBrowserDialog1.SelectedPath;
                            // Each voucher is exported by table position to its own file, named by
                            // GetFilePDFName.
                            for (int i = 1; i < StartUpTrans.DsTrans.Tables[0].Rows.Count; i++)
                            {
                                if (dsSource.Tables[0].Rows[i]["status"].ToString() == "3" || (!dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0") && !DalnoLio.StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim().Equals(dsSource.Tables[0].Rows[i]["ma_dvcs"].ToString().Trim()))) continue;
                                var stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                                var filePrefixName = GetFilePDFName(dsSource.Tables[0].Rows[i]);
                                // IsSelectedInlt mode loads each voucher's data the way single
                                // export does, then writes it with the voucher's prefix.
                                if (GridSearch.IsSelectedInlt)
                                {
                                    if (IsPhieuht())
                                    {
                                        GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, stt_rec);
                                        StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_mua_hang=gc02");
                                    }
                                    else LoadDsSourceInLT(stt_rec);

                                    GridSearch.V_XuatPdf_LT(savedpath, filePrefixName, handle);
                                }
                                else
                                {
                                    // Plain mode builds a one-voucher DataSet. It holds a copy of
                                    // the header row (Clone gives the schema and ItemArray the
                                    // values) and the voucher's detail lines from the working
                                    // copy's view.
                                    DataSet ds1 = new DataSet();
                                    DataTable newTb = dsSource.Tables[0].Clone();
                                    var dRow = dsSource.Tables[0].Rows[i];
                                    newTb.Rows.Add(dRow.ItemArray);
                                    newTb.TableName = "Table";
                                    var view = dsSource.Tables[1].DefaultView;
                                    // The working copy's detail view keeps this filter afterwards,
                                    // so it ends up on the last exported voucher.
                                    view.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    var table2 = view.ToTable();
                                    DataTable newTb2 = table2;
                                    newTb2.TableName = "Table1";
                                    newTb.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    newTb2.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    newTb2.DefaultView.Sort = "stt_rec0";
                                    ds1.Tables.Add(newTb);
                                    for (int j = 0; j < newTb2.Rows.Count; j++)
                                    {
                                        // stt is numbered 1..n in the order ToTable returned,
                                        // which follows the view's stt_rec0 sort.
                                        if (newTb2.Columns.Contains("stt")) newTb2.Rows[j]["stt"] = j + 1;
                                    }    
                                    newTb2.AcceptChanges();
                                    ds1.Tables.Add(newTb2);
                                    StartUp.GetDmnt(ds1);
                                    // Side tables match those the constructor adds, with the buyer
                                    // tax code read from this voucher's header copy.
                                    ds1.Tables.Add(CreateTableInfo().Copy());
                                    ds1.Tables.Add(CreateTableMST(StartUp.M_MA_THUE, "TableMST_NB").Copy());
                                    ds1.Tables.Add(CreateTableMST(ds1.Tables["Table"].Rows[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Copy());
                                    // Same preparation as the constructor, in a different order.
                                    // UpdateEmptyTaxCode leaves "90" lines alone, so running it
                                    // after GopDong90 does not touch the merged line.
                                    GopDong90(ds1);
                                    CreateFormatMoney(ds1);
                                    UpdateEmptyTaxCode(ds1);
                                    FrmINSOCTPN4.CalTax(ds1.Tables[0], ds1.Tables[1]);
                                    // hddt(ds1) is used instead of hddt(), because ds1 is new for
                                    // every voucher and gets one negation per export.
                                    hddt(ds1);
                                    GridSearch.DSource = ds1;
                                    // Settings go onto the header row of ds1 now held by
                                    // GridSearch.DSource.
                                    StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, GridSearch.DSource.Tables[0].DefaultView[0].Row, "nguoi_mua_hang=gc02");
                                    InsertSubRow();
                                    GridSearch.V_XuatPdf_LT(savedpath, filePrefixName, handle);
                                }
                            }
                            // Set as soon as a folder was chosen, regardless of how many vouchers
                            // were skipped.
                            isSuccess = true;
                        }
                    }
                    #endregion //Chon Folder
                }
            }

            if (isSuccess)
            {
                // Process.Start on a folder path opens that folder in the shell.
                if (ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    Process.Start(savedpath);
            }
            this.Close();
        }
        /// <summary>
        /// Previews all vouchers of the working copy (StartUp.GetSttList over dsSource). VcIn
        /// reports load through GetDsSourceHTLT and the others through LoadDsSourceInLT. The window
        /// stays open.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!CheckValid()) return;
            if (!(Checker.IsValidUnit2Print(GridSearch.DSource)))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            so_dong_in = (int)txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            if (IsPhieuht())
            {
                GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, StartUp.GetSttList(dsSource));
                StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_mua_hang=gc02", true);
                GridSearch.V_XemLT(StartupBase.Ma_ct);
            }
            else
            {
                LoadDsSourceInLT(StartUp.GetSttList(dsSource));
                GridSearch.V_XemLT(StartupBase.Ma_ct);
            }
        }
        void LoadDsSourceInLT(string sttlist)
        {
            var tvtName = "";
            tvtName = GridSearch.DSource.Tables.Contains("Table") ? "Table" : "Table";
            // Replaces GridSearch.DSource with data that StartUp.GetDsSourceLT loads from the
            // working copy for the stt list. The later steps act on that new set.
            GridSearch.DSource = StartUp.GetDsSourceLT(dsSource, sttlist);
            UpdateDataXemLT(GridSearch.DSource);
            // The new header view takes the working copy's filter, so its DefaultView[0] is the
            // current voucher that receives so_ct_goc.
            GridSearch.DSource.Tables[tvtName].DefaultView.RowFilter = dsSource.Tables[tvtName].DefaultView.RowFilter;
            GridSearch.DSource.Tables[tvtName].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
            // Lines are added with so_dong_in before the settings copy, the e-invoice changes and
            // the sort. SortData runs last so its numbering covers every row added before it.
            GridSearch.InsertSubRowLT(GridSearch.DSource.Tables["table1"], so_dong_in);
            StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_mua_hang=gc02", true);
            hddtLT(GridSearch.DSource, "table1");
            SortData(GridSearch.DSource, true);
        }
        bool IsPhieuht()
        {
            // The cast needs the active record to be a data record; callers only check it for
            // null.
            DataRecord dr = (DataRecord)GridSearch.XGReport.ActiveRecord;
            DataRowView drv = dr.DataItem as DataRowView;
            string nhom_bc = drv["nhom_bc"].ToString().Trim();
            // "VcIn" reports take their data from StartUp.GetPhieuht or GetDsSourceHTLT instead of
            // the working copy.
            return nhom_bc == "VcIn";
        }
        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void GridSearch_PrepairDesignDsSource(object sender, EventArgs e)
        {
            // Runs when the layout designer asks for a data source. GetDsSourceLT over a
            // schema-only clone, with "NONE" as the list, yields an empty table1 whose columns are
            // added where missing. The local dsSource hides the field of the same name.
            DataSet dsSource = StartUp.GetDsSourceLT(StartUpTrans.DsTrans.Clone(), "NONE");
            if (!GridSearch.DSource.Tables.Contains("table1"))
                GridSearch.DSource.Tables.Add(dsSource.Tables["table1"].Clone());
            else
            {
                foreach (DataColumn column in dsSource.Tables["table1"].Columns)
                {
                    if (!GridSearch.DSource.Tables["table1"].Columns.Contains(column.ColumnName))
                        GridSearch.DSource.Tables["table1"].Columns.Add(column.ColumnName, column.DataType);
                }
            }

            // nguoi_mua_hang is added to both tables because UpdateFromPhIn fills it from gc02
            // when printing.
            if (!GridSearch.DSource.Tables[0].Columns.Contains("nguoi_mua_hang")) GridSearch.DSource.Tables[0].Columns.Add("nguoi_mua_hang");
            if (!GridSearch.DSource.Tables["table1"].Columns.Contains("nguoi_mua_hang")) GridSearch.DSource.Tables["table1"].Columns.Add("nguoi_mua_hang");
        }
        /// <summary>
        /// Replaces each voucher's ma_loai "90" detail lines with one line holding the sums of
        /// tien2 and tien_nt2; its other columns stay at their defaults. For example, two "90"
        /// lines of 100 and 50 become one line of 150. Lowercase or capitalised table names are
        /// both accepted, and header rows with an empty stt_rec are skipped.
        /// </summary>
        public static void GopDong90(DataSet ds)
        {
            string TableName = "table";
            string TableDetailName = "table1";
            if (!ds.Tables.Contains(TableName)) TableName = "Table";
            if (!ds.Tables.Contains(TableDetailName)) TableDetailName = "Table1";
            foreach (var obj in ds.Tables[TableName].Rows)
            {
                string stt_rec = (obj as DataRow)["stt_rec"].ToString().Trim();
                if (String.IsNullOrEmpty(stt_rec)) continue;
                var rows = from r in ds.Tables[TableDetailName].AsEnumerable()
                           where r["ma_loai"].ToString().Trim() == "90" && r["stt_rec"].ToString().Trim() == stt_rec
                           select r;
                // A voucher with no "90" lines is left as it is.
                if (rows.Count() == 0) continue;
                DataRow drNew = ds.Tables[TableDetailName].NewRow();
                drNew["stt_rec"] = stt_rec;
                // The new stt_rec0 is the voucher's largest stt_rec0 as text with "1" appended, so
                // "003" gives "0031" and sorts after that line. SortData later renumbers it.
                drNew["stt_rec0"] = (from r in ds.Tables[TableDetailName].AsEnumerable()
                                     where r["stt_rec"].ToString().Trim() == stt_rec
                                     select r).Max(x => x["stt_rec0"].ToString()) + "1";
                drNew["ma_loai"] = "90";
                drNew["tien2"] = (from r in rows select ParseDecimal(r["tien2"], 0)).Sum();
                drNew["tien_nt2"] = (from r in rows select ParseDecimal(r["tien_nt2"], 0)).Sum();

                int cnt = rows.Count();
                // rows is a lazy query evaluated again at each ElementAt(0), so every pass removes
                // the first remaining match. cnt is fixed beforehand because the match count drops
                // as rows are removed.
                for (int i = 0; i < cnt; i++) ds.Tables[TableDetailName].Rows.Remove(rows.ElementAt(0));
                ds.Tables[TableDetailName].Rows.Add(drNew);
            }
            // AcceptChanges commits the removals and additions of all vouchers at once.
            ds.Tables[TableDetailName].AcceptChanges();
        }

        /// <summary>
        /// Adds FormatsTable with the StartUp money formats M_IP_TIEN and M_IP_TIEN_NT in one row.
        /// A second call on the same set does nothing.
        /// </summary>
        public void CreateFormatMoney(DataSet ds)
        {
            if (ds.Tables.Contains("FormatsTable")) return;
            ds.Tables.Add(new DataTable("FormatsTable"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN"));
            ds.Tables["FormatsTable"].Columns.Add(new DataColumn("M_IP_TIEN_NT"));
            DataRow dt = ds.Tables["FormatsTable"].NewRow();
            dt["M_IP_TIEN"] = StartUp.M_IP_TIEN;
            dt["M_IP_TIEN_NT"] = StartUp.M_IP_TIEN_NT;
            ds.Tables["FormatsTable"].Rows.Add(dt);
        }

        /// <summary>
        /// Detail lines whose ma_thue_i is empty or blank get "KT".
        /// </summary>
        public static void UpdateEmptyTaxCode(DataSet ds)
        {
            string tableName = "table1";
            if (!ds.Tables.Contains(tableName)) tableName = "Table1";
            var rows = ds.Tables[tableName].Rows;
            int i = 0;
            while (i < rows.Count)
            {
                // "90" lines are skipped, so they keep whatever tax code they have.
                if (rows[i]["ma_loai"].ToString().Trim() == "90") { i++; continue; }
                if (string.IsNullOrEmpty(rows[i]["ma_thue_i"].ToString().Trim())) rows[i]["ma_thue_i"] = "KT";
                i++;
            }
        }
        /// <summary>
        /// Orders the lines whose stt_rec0 is not "999" by the key from Func, then writes stt as 1,
        /// 2, ... per voucher and stt_rec0 as the same number padded by StartUp.PadLeft to width 4.
        /// Finally the view is sorted by stt_rec0. isviewlt picks "table1" for list data and
        /// "Table1" for the working copy, and the stt column is added when missing.
        /// </summary>
        private void SortData(DataSet ds, bool isviewlt)
        {
            string tableName = "Table1";
            if (isviewlt) tableName = "table1";
            if (!ds.Tables[tableName].Columns.Contains("stt")) ds.Tables[tableName].Columns.Add(new DataColumn("stt", typeof(string)));
            var rows = (from r in ds.Tables[tableName].AsEnumerable()
                       where r["stt_rec0"].ToString().Trim() != "999"
                             orderby Func(r)
                        select r).ToArray();
            DataTable newTable = rows.CopyToDataTable();
            int stt = 1;
            string sCurrentstt_rec = "@";
            for (int i = 0; i < rows.Count(); i++)
            {
                bool bIsChangestt_rec = false;
                // Func puts stt_rec first in the key, so each voucher's lines are contiguous and
                // the counter restarts when stt_rec changes. Rows of vouchers A, A, B get 1, 2, 1.
                if (sCurrentstt_rec != rows[i]["stt_rec"].ToString().Trim())
                {
                    stt = 1;
                    bIsChangestt_rec = true;
                }
                // rows holds the table's own DataRow objects, so these writes change the table
                // itself.
                rows[i]["stt"] = stt;
                rows[i]["stt_rec0"] = StartUp.PadLeft(stt, 4);
                stt++;
                if (bIsChangestt_rec) sCurrentstt_rec = rows[i]["stt_rec"].ToString().Trim();
            }
            ds.Tables[tableName].DefaultView.Sort = "stt_rec0";
        }

        /// <summary>
        /// Sort key: stt_rec, then a group, then stt_rec0. The group is "_1" for ordinary lines,
        /// "_2" for stt_rec0 "-1" and "_3" for ma_loai "90". So "A_1_0002" sorts before "A_2_-1",
        /// which sorts before "A_3_0031", and the merged "90" line of a voucher comes last.
        /// </summary>
        string Func(DataRow r)
        {
            string key = r["stt_rec"].ToString().Trim();
            if (r["ma_loai"].ToString().Trim() == "90")
                key += "_3";
            else
            {
                if (r["stt_rec0"].ToString().Trim() == "-1")
                    key += "_2";
                else
                    key += "_1";
            }
            return (key + "_" + r["stt_rec0"].ToString().Trim());
        }
        private bool CheckValid()
        {
            // Returns true in every case, so the CheckValid guard in each handler never stops the
            // action.
            return true;
        }
    }
}
