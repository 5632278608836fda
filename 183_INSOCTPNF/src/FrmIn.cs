/*
 * Prints, previews or exports to PDF the selected voucher, or every filtered voucher, through the
 * GridSearch report control. The constructor copies the shared StartUpTrans.DsTrans into dsSource
 * and recomputes header totals and detail names. It then adds print-only columns, filters both
 * tables to the current stt_rec and keeps a prepared snapshot in dsTmp. Form_Loaded builds the
 * print-info row bound as DataContext, and UpdateToPhin_Inlt adds rows to PhinInfo for vouchers
 * that have none. Each action validates the signing date, checks the unit, saves print info and
 * then either loads the combined "LT" source or adds sub rows to dsSource. It zeroes amount
 * columns, calls a GridSearch output method, and after each print or preview pass ResetData
 * restores dsSource from dsTmp.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using SysLib;
using System.Diagnostics;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;

namespace INSOCTPNF
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : DalnoLio.Form
    {
        /// <summary>
        /// Working dataset bound to GridSearch.DSource: Tables[0] is the voucher header and
        /// Tables[1] its detail lines. Print passes add rows to it, and ResetData replaces it.
        /// </summary>
        DataSet dsSource = new DataSet();
        /// <summary>
        /// Snapshot of dsSource taken after the constructor's totals, added columns and stt
        /// numbering. ResetData copies it back so each pass starts from the same data.
        /// </summary>
        DataSet dsTmp = new DataSet();

        /// <summary>
        /// Number of lines to print, passed to GridSearch.InsertSubRow and InsertSubRowLT. It
        /// starts from DmctInfo and is overwritten from txtso_dong at the start of every action.
        /// </summary>
        int so_dong_in = 1;
        /// <summary>
        /// Last text taken from txtctu0. ResetData writes it into so_ct_goc on every header row,
        /// because the dsTmp copy still holds that column's default of 0.
        /// </summary>
        string ctu0 = "";

        /// <summary>
        /// Order matters here: CalAmount and CalTax run before the print columns are added and
        /// before dsTmp is taken, so every ResetData restores already-computed totals rather than
        /// recomputing them.
        /// </summary>
        public FrmIn()
        {
            InitializeComponent();

            // DmctInfo["so_dong_in"] is converted to a 16-bit integer; it is also the default for
            // so03 in new print-info rows.
            so_dong_in = Convert.ToInt16(SmVcLib4.StartUpTrans.DmctInfo["so_dong_in"]);

            // The report list shown in the grid is chosen by the rep_file value of the command
            // info.
            GridSearch.ReportGroupName = SmVcLib4.StartUpTrans.CommandInfo["rep_file"].ToString();

            ((Infragistics.Windows.DataPresenter.DataPresenterBase)this.GridSearch.XGReport).RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(XGReport_RecordActivated);
            // A double-click in the report preview does the same as the preview button
            // (BtnXem_Click).
            this.GridSearch.ReportPreviewMouseDoubleClick += new SmReport4.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);

            // The designer hook adds the columns that the LT report layout and print-info mapping
            // expect; see GridSearch_PrepairDesignDsSource.
            this.GridSearch.PrepairDesignDsSource += new EventHandler(GridSearch_PrepairDesignDsSource);

            // For a non-zero Loai_ngay_ky the signing date is filled in Form_Loaded, from ngay_lct
            // for "1", from ngay_ct for "2" or with today for "3", so the field is locked.
            if (SmVcLib4.StartUpTrans.Loai_ngay_ky != "0")
                this.txtNgay_ky.IsEnabled = false;

            // With option M_VIEW_LT equal to "0", the multi-voucher preview button is hidden: its
            // grid column is collapsed and the window narrows by the button width plus 12.
            string m_view_lt = DalnoLio.Sys.Option["M_VIEW_LT"].ToString().Trim();
            if (m_view_lt.Equals("0"))
            {
                this.Width = this.Width - this.BtnXemLT.Width - 12;
                var gr = this.BtnXemLT.Parent as Grid;
                int col = Grid.GetColumn(this.BtnXemLT);
                // A zero-width column hides the button but keeps it in the tree, so
                // XGReport_RecordActivated can still set its IsEnabled without a null check.
                gr.ColumnDefinitions[col].Width = new System.Windows.GridLength(0);
                this.BtnXemLT.IsTabStop = false;
            }

            // A copy is taken so that adding rows and columns here never alters the shared DsTrans
            // tables.
            dsSource = SmVcLib4.StartUpTrans.DsTrans.Copy();
            // CalAmount must run before CalTax: it folds promotion and discount amounts into the
            // header totals that are then passed with the detail table to FrmINSOCTPNF.CalTax.
            CalAmount(); FrmINSOCTPNF.CalTax(dsSource.Tables[0], dsSource.Tables[1]);

            // so_lien defaults to 1 on every header row; the print loops set it to the number of
            // passes.
            DataColumn dcol = new DataColumn("so_lien", typeof(int));
            dcol.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(dcol);

            // so_ct_goc is an integer column that holds the txtctu0 value, 0 until the user enters
            // one.
            dcol = new DataColumn("so_ct_goc", typeof(int));
            dcol.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(dcol);

            // stt has no default; it stays empty until the numbering loop below or a print pass
            // fills it.
            dcol = new DataColumn("stt", typeof(int));
            dsSource.Tables[1].Columns.Add(dcol);
            // Both views are narrowed to the stt_rec of the first row of DsTrans's header view,
            // the voucher currently selected in the shared data.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            // Sorting by stt_rec0 makes stt numbering follow the detail line order.
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

            // Numbers the visible detail rows 1, 2, 3… in view order; with three lines whose
            // stt_rec0 sort as 1, 2, 3 they get stt 1, 2, 3.
            int k = 1; 
            foreach (DataRowView dr in dsSource.Tables[1].DefaultView) 
            {
                dr["stt"] = k;
                k++;
            }
            

            // The same filter and sort are set again on the copy, just as ResetData does after
            // each copy, since they live on each table's DefaultView.
            dsTmp = dsSource.Copy();
            dsTmp.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsTmp.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsTmp.Tables[1].DefaultView.Sort = "stt_rec0";

            GridSearch.DSource = dsSource;

            // The export button caption comes from system variable M_EXPORT_SIGN, via GetSysVar
            // when M_LAN is "V" and GetSysVar2 otherwise.
            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                btnExport.Content = DalnoLio.StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                btnExport.Content = DalnoLio.StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();

            //Nếu M_MUTI_TAX_HDDT khác 1 thì ẩn báo cáo in nhiều ts INSOCTPNF_Nhieuts
            if (StartUp.M_MUTI_TAX_HDDT != "1")
            {
                // An empty DefaultFilter takes the clause alone; otherwise it is joined with AND
                // so existing conditions are kept.
                if (GridSearch.DefaultFilter == "")
                    GridSearch.DefaultFilter = " report <> 'INSOCTPNF_Nhieuts'";
                else
                    GridSearch.DefaultFilter += " AND report <> 'INSOCTPNF_Nhieuts'";
            }
        }

        /// <summary>
        /// Called only from LoadDsSourceLT, after the grid source has been replaced, to recompute
        /// tax on its "table1" rows with FrmINSOCTPNF.CalTax2.
        /// </summary>
        void UpdateDataXemLT(DataSet ds)
        {
            DataTable table = ds.Tables["table1"];
            // Lấy dịch lại thuế CT3, vì cột thành tiên là cộng các Table (KM, thuế)
            FrmINSOCTPNF.CalTax2(table);
        }

        /// <summary>
        /// Rewrites each header row's totals to include promotion and subtract discount. It then
        /// appends each line's promotion print name to ten_vt and ten_vt2. The totals step is not
        /// repeatable: a second run on the same rows would add t_tien_km and subtract t_ck again.
        /// The name step is repeatable because of its Contains checks.
        /// </summary>
        void CalAmount()
        {
            foreach (DataRow dr in dsSource.Tables[0].Rows)
            {
                // A non-empty ten_kh_thue replaces ten_kh, so the printed customer name is the tax
                // name when one is set.
                if (dr["ten_kh_thue"].ToString() != "")
                    dr["ten_kh"] = dr["ten_kh_thue"];

                // All inputs are read before any field is written, so each formula below uses the
                // original values even though t_tien2 and t_thue are overwritten.
                decimal t_tien_nt = DalnoLio.Sys.Data.ToDec(dr["t_tien_nt2"]);
                decimal t_tien = DalnoLio.Sys.Data.ToDec(dr["t_tien2"]);

                decimal t_ck_nt = DalnoLio.Sys.Data.ToDec(dr["t_ck_nt"]);
                decimal t_ck = DalnoLio.Sys.Data.ToDec(dr["t_ck"]);

                decimal t_thue_nt = DalnoLio.Sys.Data.ToDec(dr["t_thue_nt"]);
                decimal t_thue = DalnoLio.Sys.Data.ToDec(dr["t_thue"]);

                decimal t_tien_km_nt = DalnoLio.Sys.Data.ToDec(dr["t_tien_km_nt"]);
                decimal t_tien_km = DalnoLio.Sys.Data.ToDec(dr["t_tien_km"]);

                decimal t_thue_km_nt = DalnoLio.Sys.Data.ToDec(dr["t_thue_km_nt"]);
                decimal t_thue_km = DalnoLio.Sys.Data.ToDec(dr["t_thue_km"]);

                // Example: t_tien2 1000, t_tien_km 200, t_ck 50 gives t_tien2 = t_tien_sau_ck =
                // 1150.
                dr["t_tien_sau_ck_nt"] = dr["t_tien_nt2"] = t_tien_nt + t_tien_km_nt - t_ck_nt;
                dr["t_tien_sau_ck"] = dr["t_tien2"] = t_tien + t_tien_km - t_ck;

                // Example: t_thue 100 and t_thue_km 20 give t_thue 120. With the amounts above,
                // t_tt becomes 1150 + 120 = 1270.
                dr["t_thue_nt"] = t_thue_nt + t_thue_km_nt;
                dr["t_thue"] = t_thue + t_thue_km;

                dr["t_tt_nt"] = t_tien_nt + t_tien_km_nt - t_ck_nt + t_thue_nt + t_thue_km_nt;
                dr["t_tt"] = t_tien + t_tien_km - t_ck + t_thue + t_thue_km;
            }

            // The promotion list is loaded once here, before the StartUp.GetKm lookups in the loop
            // below.
            StartUp.LoadDmkm();           

            foreach (DataRow dr in dsSource.Tables[1].AsEnumerable())
            {
                string ma_km = dr["km_ck"].ToString().Trim();

                // An empty or "0" km_ck means the line has no promotion, and its names stay as
                // they are.
                if (ma_km == "" || ma_km == "0")
                    continue;

                DataRow drKm = StartUp.GetKm(ma_km);
                // A code that GetKm cannot find is skipped instead of failing.
                if (drKm == null)
                    continue;

                string ten_km_in = drKm["ten_km_in"].ToString().Trim();
                string ten_km_in2 = drKm["ten_km_in2"].ToString().Trim();

                string ten_vt = dr["ten_vt"].ToString().Trim();
                string ten_vt2 = dr["ten_vt2"].ToString().Trim();

                // Only a non-empty print name is appended. The Contains check stops a second
                // append: "Item A" with print name "Gift" becomes "Item A - Gift", and running
                // again leaves it unchanged.
                if (ten_km_in != "")
                {
                    ten_km_in = " - " + ten_km_in;
                    if (!ten_vt.Contains(ten_km_in))
                        dr["ten_vt"] = ten_vt + ten_km_in;
                }

                if (ten_km_in2 != "")
                {
                    ten_km_in2 = " - " + ten_km_in2;
                    if (!ten_vt2.Contains(ten_km_in2))
                        dr["ten_vt2"] = ten_vt2 + ten_km_in2;
                }
            }
        }

        /// <summary>
        /// Loads or creates the print-info row and binds it as DataContext, so the signing date,
        /// copies, line count and the gc02/gc03 fields edit that row. Any exception is logged
        /// through ErrorLog.CatchMessage and the form stays open with what was set so far.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // LorlaNor.SysFunc.Cat_Dau is applied to the window title.
                this.Title = LorlaNor.SysFunc.Cat_Dau(this.Title);

                DataTable dt = SmVcLib4.StartUpTrans.GetPhIn();

                DataRow dr = null;

                // With no saved print info, a default row is built for the current voucher:
                // UpdateDefaultPhIn first, then the fields below override its values.
                if (dt.Rows.Count == 0)
                {
                    dr = dt.NewRow();

                    SmVcLib4.StartUpTrans.UpdateDefaultPhIn(dr);

                    dr["ma_ct"] = DalnoLio.StartupBase.Ma_ct;
                    dr["stt_rec"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    dr["so01"] = 0;

                    // so02 takes DmctInfo so_lien, or 1 when it is DBNull, and so03 takes the line
                    // count. These are the same defaults UpdateToPhin_Inlt uses.
                    dr["so02"] = SmVcLib4.StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : SmVcLib4.StartUpTrans.DmctInfo["so_lien"];
                    dr["so03"] = so_dong_in;

                    // gc02 and gc03 are later copied into nguoi_giao_hang and ho_ten_thukho by
                    // every UpdateFromPhIn call ("nguoi_giao_hang=gc02;ho_ten_thukho=gc03").
                    dr["gc02"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"].ToString();

                    string ma_kho_i = "";
                    // With no visible detail line, ma_kho_i stays empty and GetThu_kho receives
                    // "".
                    if (SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        ma_kho_i = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString().Trim();
                    dr["gc03"] = SmVcLib4.StartUpTrans.GetThu_kho(ma_kho_i);

                    dt.Rows.Add(dr);
                }

                // Whether the row was just added or already stored, the first row is the one that
                // is edited and bound.
                dr = dt.Rows[0];
                // Values other than "1", "2" or "3" leave ngay_ky_phieu as stored, so the user's
                // own date from txtNgay_ky is kept.
                switch (SmVcLib4.StartUpTrans.Loai_ngay_ky)
                {
                    case "1":
                        dr["ngay_ky_phieu"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_lct"];
                        break;
                    case "2":
                        dr["ngay_ky_phieu"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        break;
                    case "3":
                        dr["ngay_ky_phieu"] = DateTime.Now.Date;
                        break;
                }

                // Runs before binding, so PhinInfo already has rows for every voucher when a batch
                // action maps print info per voucher.
                UpdateToPhin_Inlt();

                this.DataContext = dt;

                txtctu0.Focus();
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Builds a PhinInfo row for each DsTrans header row (all rows, not only the filtered view)
        /// that has a non-empty stt_rec and no PhinInfo row with the same trimmed stt_rec. Each new
        /// row gets the listed columns, and the rows are merged into PhinInfo in one step. Existing
        /// PhinInfo rows are never changed, so running it again adds nothing for vouchers already
        /// present.
        /// </summary>
        void UpdateToPhin_Inlt()
        {
            string[] columns = new string[] { "stt_rec", "ma_ct", "so01", "so02", "so03", "gc02",
                "gc03", "nguoi_lap_phieu", "ngay_ky_phieu" };
            // The Any test checks PhinInfo as it was before the merge; new rows are only added by
            // the Merge below.
            var v = SmVcLib4.StartUpTrans.DsTrans.Tables[0].AsEnumerable().Where(
                x => x["stt_rec"].ToString().Trim() != "" &&
                !SmVcLib4.StartUpTrans.PhinInfo.Rows.Cast<DataRow>().Any(
                    y => x["stt_rec"].ToString().Trim() == y["stt_rec"].ToString().Trim())
                    ).Select(x =>
                    {
                        DataRow dr = SmVcLib4.StartUpTrans.PhinInfo.NewRow();
                        foreach (var col in columns)
                        {
                            switch (col)
                            {
                                // so01, so02 and so03 get the same defaults as a new row in
                                // Form_Loaded.
                                case "so01":
                                    dr[col] = 0;
                                    break;
                                case "so02":
                                    dr[col] = SmVcLib4.StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : SmVcLib4.StartUpTrans.DmctInfo["so_lien"];
                                    break;
                                case "so03":
                                    dr[col] = so_dong_in;
                                    break;
                                case "gc02":
                                    dr[col] = x["ong_ba"].ToString();
                                    break;
                                case "gc03":
                                    {
                                        // gc03 is filled only when the detail table has ma_kho_i;
                                        // otherwise the column keeps its default in the new row.
                                        if (SmVcLib4.StartUpTrans.DsTrans.Tables[1].Columns.Contains("ma_kho_i"))
                                        {
                                            string ma_kho_i = "";             
                                            var query = from z in SmVcLib4.StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                                        where x["stt_rec"].ToString().Trim() == z["stt_rec"].ToString().Trim()
                                                        select z["ma_kho_i"];
                                            // The first detail row of this voucher supplies the
                                            // warehouse; with none, GetThu_kho receives "".
                                            if (query.Count() > 0)
                                                ma_kho_i = query.FirstOrDefault().ToString().Trim();
                                            dr[col] = SmVcLib4.StartUpTrans.GetThu_kho(ma_kho_i);
                                        }
                                    }
                                    break;
                                case "ngay_ky_phieu":
                                    // Same date rule as Form_Loaded, but taken from this voucher's
                                    // own row: "1" uses ngay_lct, "2" uses ngay_ct, "3" uses
                                    // today, and any other value leaves it empty.
                                    switch (SmVcLib4.StartUpTrans.Loai_ngay_ky)
                                    {
                                        case "1":
                                            dr["ngay_ky_phieu"] = x["ngay_lct"];
                                            break;
                                        case "2":
                                            dr["ngay_ky_phieu"] = x["ngay_ct"];
                                            break;
                                        case "3":
                                            dr["ngay_ky_phieu"] = DateTime.Now.Date;
                                            break;
                                    }
                                    break;
                                case "nguoi_lap_phieu":
                                    // Only users flagged La_nguoi_lap_phieu get their Comment
                                    // written as nguoi_lap_phieu; for others the field stays
                                    // empty.
                                    if (DalnoLio.Sys.User.La_nguoi_lap_phieu)
                                        dr["nguoi_lap_phieu"] = DalnoLio.Sys.User.Comment;
                                    break;
                                default:
                                    // The remaining columns, stt_rec and ma_ct, are copied as they
                                    // are from the header row.
                                    dr[col] = x[col];
                                    break;
                            }
                        }
                        return dr;
                    }).ToArray();
            // The count check is required because CopyToDataTable throws on an empty sequence.
            // Merge with MissingSchemaAction.Ignore drops columns PhinInfo does not have.
            if (v.Count() > 0)
                SmVcLib4.StartUpTrans.PhinInfo.Merge(v.CopyToDataTable(), false, MissingSchemaAction.Ignore);
        }

        /// <summary>
        /// Makes GridSearch.DSource carry the LT table "table1" and the print-info columns so the
        /// report designer can bind to them. The schema comes from GetDsSourceLT on an empty clone
        /// of DsTrans with "NONE". Every step checks Contains first, so repeated calls add nothing
        /// twice. The local dsSource hides the field, which is not touched here.
        /// </summary>
        private void GridSearch_PrepairDesignDsSource(object sender, EventArgs e)
        {
            DataSet dsSource = StartUp.GetDsSourceLT(SmVcLib4.StartUpTrans.DsTrans.Clone(), "NONE");
            if (!this.GridSearch.DSource.Tables.Contains("table1"))
                this.GridSearch.DSource.Tables.Add(dsSource.Tables["table1"].Clone());
            else
            {
                // When table1 already exists, only missing columns are added, each with the type
                // of its counterpart.
                foreach (DataColumn col in dsSource.Tables["table1"].Columns)
                {
                    if (!this.GridSearch.DSource.Tables["table1"].Columns.Contains(col.ColumnName))
                        this.GridSearch.DSource.Tables["table1"].Columns.Add(col.ColumnName, col.DataType);
                }
            }
            // Print-info columns are added to table1 and to Tables[0]; apart from ngay_ky_phieu
            // (DateTime), they are added as string columns.
            if (!this.GridSearch.DSource.Tables["table1"].Columns.Contains("ngay_ky_phieu"))
                this.GridSearch.DSource.Tables["table1"].Columns.Add("ngay_ky_phieu", typeof(DateTime));
            if (!this.GridSearch.DSource.Tables["table1"].Columns.Contains("nguoi_lap_phieu"))
                this.GridSearch.DSource.Tables["table1"].Columns.Add("nguoi_lap_phieu");
            if (!this.GridSearch.DSource.Tables["table1"].Columns.Contains("nguoi_giao_hang"))
                this.GridSearch.DSource.Tables["table1"].Columns.Add("nguoi_giao_hang");
            if (!this.GridSearch.DSource.Tables["table1"].Columns.Contains("ho_ten_thukho"))
                this.GridSearch.DSource.Tables["table1"].Columns.Add("ho_ten_thukho");

            if (!this.GridSearch.DSource.Tables[0].Columns.Contains("ngay_ky_phieu"))
                this.GridSearch.DSource.Tables[0].Columns.Add("ngay_ky_phieu", typeof(DateTime));
            if (!this.GridSearch.DSource.Tables[0].Columns.Contains("nguoi_lap_phieu"))
                this.GridSearch.DSource.Tables[0].Columns.Add("nguoi_lap_phieu");
            if (!this.GridSearch.DSource.Tables[0].Columns.Contains("nguoi_giao_hang"))
                this.GridSearch.DSource.Tables[0].Columns.Add("nguoi_giao_hang");
            if (!this.GridSearch.DSource.Tables[0].Columns.Contains("ho_ten_thukho"))
                this.GridSearch.DSource.Tables[0].Columns.Add("ho_ten_thukho");
        }

        /// <summary>
        /// For detail rows whose ma_loai is "90", negates tien2 and tien_nt2 and clears both tax
        /// fields. A tien2 of 500 becomes -500; a second call on the same rows flips it back to
        /// 500. It does nothing when the detail table has no ma_loai column.
        /// </summary>
        public void ApTienLoai90(DataSet ds)
        {
            DataTable dtCT = ds.Tables[1];
            if (!dtCT.Columns.Contains("ma_loai")) return;
            foreach (DataRow drct in dtCT.Rows)
            {
                if (drct["ma_loai"].ToString().Trim() != "90") continue;
                drct["tien2"] = -DalnoLio.Sys.Data.ToDec(drct["tien2"]);
                drct["tien_nt2"] = -DalnoLio.Sys.Data.ToDec(drct["tien_nt2"]);
                drct["thue"] = 0;
                drct["thue_nt"] = 0;
            }
        }
        /// <summary>
        /// Passes the dataset and the active report's "mau" value to StartUpTrans.DieuChinhLoai90.
        /// An active report record is expected, since its DataItem is read without a null check.
        /// </summary>
        public void CapnhatLoai90(DataSet ds)
        {
            DataRecord dr1 = (DataRecord)((Infragistics.Windows.DataPresenter.DataPresenterBase)this.GridSearch.XGReport).ActiveRecord;
            DataRowView drv = dr1.DataItem as DataRowView;
            string mau = drv["mau"].ToString().Trim();
            SmVcLib4.StartUpTrans.DieuChinhLoai90(ds, mau);
        }

        /// <summary>
        /// Prepares dsSource's detail for one print pass. CapnhatLoai90 runs first. For report
        /// INSOCTPNF with a positive header discount, a detail row with stt_rec0 -1 carrying the
        /// discount amounts is added. The detail table and line count then go to
        /// GridSearch.InsertSubRow. Callers number stt afterwards and call ResetData once the pass
        /// is output.
        /// </summary>
        void InsertSubRow()
        {
            CapnhatLoai90(dsSource);
            // Thêm dòng chiết khấu cho in

            DataRecord dr = (DataRecord)((Infragistics.Windows.DataPresenter.DataPresenterBase)this.GridSearch.XGReport).ActiveRecord;
            DataRowView drv = dr.DataItem as DataRowView;

            if (drv["report"].ToString().Trim() == "INSOCTPNF")
            {
                // Either the foreign-currency or the base discount being positive is enough; both
                // are read from the filtered header row.
                if (Convert.ToDecimal(dsSource.Tables[0].DefaultView[0]["t_ck_nt"]) > 0 || Convert.ToDecimal(dsSource.Tables[0].DefaultView[0]["t_ck"]) > 0)
                {
                    DataRecord dtr = (DataRecord)((Infragistics.Windows.DataPresenter.DataPresenterBase)this.GridSearch.XGReport).ActiveRecord;
                    DataRow newCTRow = dsSource.Tables[1].NewRow();
                    newCTRow["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    newCTRow["stt_rec0"] = -1;
                    // dtr is the same active record read above; the names "Chiết khấu" and
                    // "Discount" are set only when it is not null.
                    if (dtr != null)
                    {
                        newCTRow["ten_vt"] = "Chiết khấu";
                        newCTRow["ten_vt2"] = "Discount";
                    }
                    // The discount amounts are copied as stored in t_ck_nt and t_ck.
                    newCTRow["tien_nt2"] = dsSource.Tables[0].DefaultView[0]["t_ck_nt"];
                    newCTRow["tien2"] = dsSource.Tables[0].DefaultView[0]["t_ck"];
                    dsSource.Tables[1].Rows.Add(newCTRow);
                }
                // Commits the added row inside the report check; for other reports the detail
                // table's pending changes are left as they are.
                dsSource.Tables[1].AcceptChanges();
            }

            GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
        }

        /// <summary>
        /// Restores dsSource from the dsTmp snapshot, which drops rows added by InsertSubRow and
        /// resets so_lien and stt. It sets the filter back to the voucher selected in DsTrans,
        /// writes ctu0 into so_ct_goc on every header row and rebinds the grid. Batch loops
        /// therefore set their own filter again at the start of each pass.
        /// </summary>
        void ResetData()
        {
            dsSource = dsTmp.Copy();
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

            for (int i = 0; i < dsSource.Tables[0].Rows.Count; i++)            
                dsSource.Tables[0].Rows[i]["so_ct_goc"] = ctu0;
            
            // The so_ct_goc writes are committed so the rebound source has no pending changes.
            dsSource.Tables[0].AcceptChanges();

            GridSearch.DSource = dsSource;
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the form without printing.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Prints the current voucher. With the LT report it prints once from the combined source.
        /// Otherwise it runs so_lien passes, each with fresh sub rows, numbering, zeroed amounts
        /// and a ResetData. A null txtlien skips printing, and the form closes in every path after
        /// the checks pass.
        /// </summary>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;

            // When licensing is by unit, a voucher whose ma_dvcs differs from the current unit
            // shows message 54321 and the print stops.
            if (SmReport4.Report.Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                DalnoLio.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            so_dong_in = (int)txtso_dong.nValue;

            // The edited print-info table is saved before any output, so UpdateFromPhIn and the LT
            // loaders read the current values.
            SmVcLib4.StartUpTrans.SetPhIn(this.DataContext as DataTable);

            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceLT(dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString());
                UpdateEmptyVonToDataPrint();
                GridSearch.V_In(1); this.Close();
                return;
            }

            if (this.txtlien.Value != null)
            {
                // Print info is copied into the header row before the loop and again on each pass,
                // since ResetData replaces dsSource with a copy lacking those values.
                SmVcLib4.StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");

                ctu0 = this.txtctu0.Text;
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = this.txtctu0.Text;
                int so_lien_in = 1; 
                // Passes = ceiling of requested copies divided by the report's so_lien. Example:
                // txtlien 5 with report so_lien 2 gives ceil(2.5) = 3 passes; txtlien 0 gives 0
                // passes.
                int so_lien = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble(((Infragistics.Windows.DataPresenter.DataRecord)this.GridSearch.XGReport.ActiveRecord).Cells["so_lien"].Value)));
                dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien;
                while (so_lien_in <= so_lien)
                {
                    SmVcLib4.StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien;
                    InsertSubRow();
                    // Numbering skips rows whose stt_rec0 is "999": they get an empty stt but
                    // still advance k. Lines A, a "999" row and B in view order get 1, empty and
                    // 3.
                    int k = 1;
                    foreach (DataRowView dr in dsSource.Tables[1].DefaultView)
                    {
                        if (dr["stt_rec0"].ToString() == "999")
                            dr["stt"] = DBNull.Value;
                        else
                            dr["stt"] = k;
                        k++;

                    }

                    // Amounts are zeroed right before output, on the data the grid is currently
                    // bound to.
                    UpdateEmptyVonToDataPrint();
                    GridSearch.V_In(1);
                    // Resets after each pass so the next pass starts without the rows this pass
                    // added.
                    ResetData();
                    so_lien_in++;
                }
            }

            this.Close();
        }

        /// <summary>
        /// Prints every filtered voucher. Unit validity is checked on the whole grid source, and
        /// with M_IN_HOI_CK "1" the user must confirm (default No). The LT report prints all
        /// stt_recs from GetSttList in one call. Otherwise every header row from index 1 onward
        /// gets so_lien passes. Each pass filters to that row's stt_rec, maps print info, adds sub
        /// rows, numbers, prints and resets. Finally the shared DsTrans views are pointed back at
        /// the row FrmINSOCTPNF.iRow held before the loop.
        /// </summary>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;

            if (!SmReport4.Report.Checker.IsValidUnit2Print(this.GridSearch.DSource))
            {
                DalnoLio.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            so_dong_in = (int)txtso_dong.nValue;

            SmVcLib4.StartUpTrans.SetPhIn(this.DataContext as DataTable);
            if (this.txtlien.Value != null)
            {
                if (DalnoLio.Sys.Option.M_IN_HOI_CK == "1")
                {
                    if (DalnoLio.ExMessageBox.Show(1345, "Có chắc chắn in tất cả các chứng từ đã được lọc ?",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return;
                }
                if (GridSearch.IsSelectedInlt)
                {
                    LoadDsSourceLT(StartUp.GetSttList(GridSearch.DSource));
                    UpdateEmptyVonToDataPrint();
                    GridSearch.V_In(1); this.Close();
                    return;
                }
                // txtctu0 is written into so_ct_goc on all header rows and kept in ctu0 so
                // ResetData repeats it after each pass.
                ctu0 = this.txtctu0.Text;
                for (int i = 0; i < dsSource.Tables[0].Rows.Count; i++)
                    dsSource.Tables[0].Rows[i]["so_ct_goc"] = this.txtctu0.Text;
                dsSource.Tables[0].AcceptChanges();

                int iR = FrmINSOCTPNF.iRow;
                int so_lien = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble(((Infragistics.Windows.DataPresenter.DataRecord)this.GridSearch.XGReport.ActiveRecord).Cells["so_lien"].Value)));
                dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien;

                int so_lien_in = 1;
                SmVcLib4.StartUpTrans.UpdateFromPhIn(SmVcLib4.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0], "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");
                // Rows are indexed from 1; dsSource rows are in the same order as DsTrans, since
                // they come from its copy.
                for (int iRow = 1; iRow < SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Count; iRow++)
                {
                    so_lien_in = 1;
                    while (so_lien_in <= so_lien)
                    {
                        // The filter is set on every pass because ResetData sets it back to the
                        // originally selected voucher.
                        dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                        dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                        dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                        // Maps print info from PhinInfo, one row per voucher, into the header
                        // table with the same gc02/gc03 mapping as single prints.
                        SmVcLib4.StartUpTrans.UpdateFromPhIn(SmVcLib4.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0], "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");
                        dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien;

                        InsertSubRow();
                        int k = 1;
                        foreach (DataRowView dr in dsSource.Tables[1].DefaultView)
                        {
                            if (dr["stt_rec0"].ToString() == "999")
                                dr["stt"] = DBNull.Value;
                            else
                                dr["stt"] = k;
                            k++;

                        }

                        UpdateEmptyVonToDataPrint();
                        GridSearch.V_In(1);
                        ResetData();
                        so_lien_in++;
                    }
                }
                // iR was read before the loop; these lines point the shared DsTrans header and
                // detail views at that voucher again.
                SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[iR]["stt_rec"].ToString() + "'";
                SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[iR]["stt_rec"].ToString() + "'";
                SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
            }
            this.Close();
        }

        /// <summary>
        /// Previews the current voucher once. The LT report previews from the combined source and
        /// returns without ResetData. Otherwise sub rows are added before print info is mapped into
        /// the header, and ResetData runs after the preview. It is also called with null arguments
        /// by the report double-click handler.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;

            if (SmReport4.Report.Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                DalnoLio.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            so_dong_in = (int)txtso_dong.nValue;

            SmVcLib4.StartUpTrans.SetPhIn(this.DataContext as DataTable);

            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceLT(dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString());
                UpdateEmptyVonToDataPrint();
                GridSearch.V_Xem();
                return;
            }

            ctu0 = this.txtctu0.Text;
            dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = this.txtctu0.Text;
            // Unlike printing, there is no so_lien loop: exactly one pass is prepared.
            InsertSubRow();

            SmVcLib4.StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");

            UpdateEmptyVonToDataPrint();
            GridSearch.V_Xem();

            ResetData();
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void GridSearch_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Runs only once focus has left the whole control (IsFocusWithin false). An empty value
        /// becomes 0 before being written to so_ct_goc of the current header row.
        /// </summary>
        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtctu0.IsFocusWithin)
            {
                if (Convert.ToString(this.txtctu0.Value) == "")
                    this.txtctu0.Value = 0;
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = this.txtctu0.Value;
            }
            
        }

        /// <summary>
        /// An empty copy count becomes 0, which gives zero print passes in the print loops (ceil(0
        /// / so_lien) = 0).
        /// </summary>
        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtlien.IsFocusWithin)
            {
                if (Convert.ToString(this.txtlien.Value) == "")
                    this.txtlien.Value = 0;
            }
        }

        /// <summary>
        /// Exports the current voucher to one PDF whose name comes from
        /// GetFileNameExportWithSignature. It returns silently unless exactly one header row is
        /// visible. There is no sub-row pass and no ResetData; the LT report loads the combined
        /// source, and other reports only map print info into the header.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;

            if (SmReport4.Report.Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                DalnoLio.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            so_dong_in = (int)txtso_dong.nValue;

            SmVcLib4.StartUpTrans.SetPhIn(this.DataContext as DataTable);

            if (dsSource.Tables[0].DefaultView.Count != 1) return;

            string fileExport = SmVcLib4.StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);

            // The window's Win32 handle is passed to V_XuatPdf along with the file name.
            IntPtr userHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            if (GridSearch.IsSelectedInlt)
                LoadDsSourceLT(dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString());
            else
                SmVcLib4.StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");

            UpdateEmptyVonToDataPrint();
            GridSearch.V_XuatPdf(fileExport, userHandle);
        }

        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            // The batch PDF button delegates all its work to ExportPDT_LT.
            ExportPDT_LT();
        }

        /// <summary>
        /// Builds a PDF base name from an 8-digit yyyyMMdd date of ngay_ct, then ma_qs and so_ct,
        /// joined by underscores. The result goes through DeleteSpecialCharacter.
        /// </summary>
        public string GetFilePDFName(DataRow dr)
        {
            string filename = "";
            filename = string.Format("{0}_{1}_{2}",
                Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"),
                dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());
            return LorlaNor.SysFunc.DeleteSpecialCharacter(DalnoLio.StartupBase.SysObj, filename);
        }

        /// <summary>
        /// Exports each filtered voucher to its own PDF in a folder the user chooses. Header rows
        /// from index 1 onward are visited, and rows with status "3" are skipped. The LT report
        /// loads the combined source per stt_rec. Other reports need a copy count and add sub rows
        /// by calling GridSearch.InsertSubRow directly, so CapnhatLoai90 and the discount row of
        /// this form's InsertSubRow are not applied. Once the folder dialog returns OK the user is
        /// offered to open the folder, and the form closes in every path after the checks.
        /// </summary>
        public void ExportPDT_LT()
        {
            if (!CheckValid())
                return;

            if (!SmReport4.Report.Checker.IsValidUnit2Print(this.GridSearch.DSource))
            {
                DalnoLio.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            so_dong_in = (int)txtso_dong.nValue;

            SmVcLib4.StartUpTrans.SetPhIn(this.DataContext as DataTable);

            bool isPDF = false;
            string fileFolder = "";
            IntPtr userHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            var drr = (DataRecord)((Infragistics.Windows.DataPresenter.DataPresenterBase)this.GridSearch.XGReport).ActiveRecord;
            DataRowView drrv = drr.DataItem as DataRowView;
            // The batch export runs only when a folder is chosen and, with M_IN_HOI_CK "1", the
            // user confirms; otherwise the form closes without exporting.
            {
                if (DalnoLio.Sys.Option.M_IN_HOI_CK != "1" || DalnoLio.ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // The WinForms FolderBrowserDialog is disposed by the using block once the
                    // export finishes.
                    using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
                    {
                    fbd.RootFolder = Environment.SpecialFolder.MyComputer;

                    System.Windows.Forms.DialogResult result = fbd.ShowDialog();
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            // Print info from PhinInfo is mapped into the header table once,
                            // before any file is written.
                            SmVcLib4.StartUpTrans.UpdateFromPhIn(SmVcLib4.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0], "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");

                            fileFolder = fbd.SelectedPath;

                            for (int iRow = 1; iRow < dsSource.Tables[0].Rows.Count; iRow++)
                            {
                                if (dsSource.Tables[0].Rows[iRow]["status"].ToString() == "3") continue;
                                string stt_rec = dsSource.Tables[0].Rows[iRow]["stt_rec"].ToString();
                                // Each file name comes from GetFilePDFName on the header row, so
                                // two vouchers with the same date, ma_qs and so_ct produce the
                                // same name.
                                string fileName = GetFilePDFName(dsSource.Tables[0].Rows[iRow]);

                                if (GridSearch.IsSelectedInlt)
                                {
                                    LoadDsSourceLT(stt_rec);
                                    UpdateEmptyVonToDataPrint();
                                    GridSearch.V_XuatPdf_LT(fileFolder, fileName, userHandle);
                                    continue;
                                }

                                if (txtlien.Value == null) continue;
                                int iR = FrmINSOCTPNF.iRow;
                                int so_lien_in = 1;

                                int so_lien = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble(((Infragistics.Windows.DataPresenter.DataRecord)this.GridSearch.XGReport.ActiveRecord).Cells["so_lien"].Value)));
                                dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_in;
                                so_lien_in = 1;
                                while (so_lien_in <= so_lien)
                                {
                                    dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);

                                    int k = 1;
                                    // Same numbering rule as printing: rows with stt_rec0 "999"
                                    // get an empty stt but still advance k.
                                    foreach (DataRowView dr in dsSource.Tables[1].DefaultView)
                                    {
                                        if (dr["stt_rec0"].ToString() == "999")
                                            dr["stt"] = DBNull.Value;
                                        else
                                            dr["stt"] = k;
                                        k++;

                                    }

                                    so_lien_in++;
                                }
                                // The grid is rebound to dsSource after the passes, before the
                                // voucher's file is written.
                                GridSearch.DSource = dsSource;

                                UpdateEmptyVonToDataPrint();
                                GridSearch.V_XuatPdf_LT(fileFolder, fileName, userHandle);
                            }
                            
                            // Set once the dialog returns OK, even if every row was skipped.
                            isPDF = true;
                        }
                    }                                        
                }
            }

            if (isPDF == true)
            {
                // Process.Start with the folder path opens it in the shell when the user answers
                // Yes (default No).
                if (DalnoLio.ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    System.Diagnostics.Process.Start(fileFolder);
            }

            this.Close();
        }

        /// <summary>
        /// Previews all filtered vouchers with the LT report via V_XemLT for the current Ma_ct. It
        /// needs an active report record, and it does not close the form.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (this.GridSearch.XGReport.ActiveRecord == null)
                return;

            if (!CheckValid())
                return;

            if (!SmReport4.Report.Checker.IsValidUnit2Print(this.GridSearch.DSource))
            {
                DalnoLio.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            so_dong_in = (int)txtso_dong.nValue;

            SmVcLib4.StartUpTrans.SetPhIn(this.DataContext as DataTable);

            LoadDsSourceLT(StartUp.GetSttList(GridSearch.DSource));
            UpdateEmptyVonToDataPrint();
            GridSearch.V_XemLT(DalnoLio.StartupBase.Ma_ct);
        }

        /// <summary>
        /// Replaces the grid source with GetDsSourceLT for the given stt_rec list and recomputes
        /// its tax. It adds one discount row per id_grp group of table1 and copies txtctu0 into
        /// so_ct_goc. It then adds LT sub rows for the last table and maps print info from PhinInfo
        /// into table1. The caller must have called SetPhIn first, so PhinInfo holds the edited
        /// values.
        /// </summary>
        void LoadDsSourceLT(string sttlist)
        {
            GridSearch.DSource = StartUp.GetDsSourceLT(GridSearch.DSource, sttlist);
            UpdateDataXemLT(GridSearch.DSource);

            DataTable dt = GridSearch.DSource.Tables["table1"];
            // Thêm dòng chiết khấu cho in
            var query = (from x in dt.AsEnumerable() group x by x["id_grp"] into g select new { stt_rec = g.Max(x => x["stt_rec"]).ToString(), stt = Convert.ToInt32(g.Max(k => k["stt"])), id_grp = Convert.ToInt32(g.Max(k => k["id_grp"])) });
            foreach (var row in query)
            {
                InsertRowCT3(dt, row.stt_rec, row.id_grp, row.stt);
            }
            string t_name = "";
            // The header table is "Table" when the grid source has one and "TablePH" otherwise.
            if (GridSearch.DSource.Tables.Contains("Table"))
                t_name = "Table";
            else
                t_name = "TablePH";
            // dsSource's header filter has the form "stt_rec= '…'", so the same text selects the
            // current voucher's rows in table1 for the so_ct_goc update.
            var rows = GridSearch.DSource.Tables["table1"].Select(dsSource.Tables[t_name].DefaultView.RowFilter);
            foreach (var rw in rows)
                rw["so_ct_goc"] = this.txtctu0.Value;
            GridSearch.DSource.Tables[t_name].DefaultView.RowFilter = dsSource.Tables[t_name].DefaultView.RowFilter;
            GridSearch.DSource.Tables[t_name].DefaultView[0]["so_ct_goc"] = this.txtctu0.Value;
            // The line count goes to InsertSubRowLT together with the index of the grid source's
            // last table.
            GridSearch.InsertSubRowLT(DalnoLio.StartupBase.Ma_ct, GridSearch.DSource.Tables.Count - 1, so_dong_in);

            SmVcLib4.StartUpTrans.UpdateFromPhIn(SmVcLib4.StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"],
                "nguoi_giao_hang=gc02;ho_ten_thukho=gc03", true);
        }

        /// <summary>
        /// Adds one discount row for a voucher to the LT table when the active report is INSOCTPNF
        /// and that voucher's t_ck or t_ck_nt is positive. The first table row with the stt_rec
        /// supplies the discount and totals; callers pass an stt_rec taken from dt, so that row
        /// exists. The new row goes into group id_grp with stt one past the given value and
        /// stt_rec0 -1. It also copies the voucher's header totals so grouped report totals match
        /// its other rows.
        /// </summary>
        void InsertRowCT3(DataTable dt, string stt_rec, int id_grp, int stt)
        {
            var rows = dt.Select("stt_rec = '" + stt_rec + "'");
            DataRow drow = rows[0];

            decimal t_ck = DalnoLio.Sys.Data.ToDec(drow["t_ck"]);
            decimal t_ck_nt = DalnoLio.Sys.Data.ToDec(drow["t_ck_nt"]);

            DataRecord dr = (DataRecord)((Infragistics.Windows.DataPresenter.DataPresenterBase)this.GridSearch.XGReport).ActiveRecord;
            DataRowView drv = dr.DataItem as DataRowView;

            if (drv["report"].ToString().Trim() == "INSOCTPNF")
            {
                if (t_ck > 0 || t_ck_nt > 0)
                {
                    DataRecord dtr = (DataRecord)((Infragistics.Windows.DataPresenter.DataPresenterBase)this.GridSearch.XGReport).ActiveRecord;
                    DataRow newCTRow = dt.NewRow();
                    newCTRow["id_grp"] = id_grp;
                    newCTRow["stt"] = stt + 1;
                    newCTRow["stt_rec"] = stt_rec;
                    newCTRow["stt_rec0"] = -1;
                    if (dtr != null)
                    {
                        newCTRow["ten_vt"] = "Chiết khấu";
                        newCTRow["ten_vt2"] = "Discount";
                    }
                    newCTRow["tien2"] = t_ck;
                    newCTRow["tien_nt2"] = t_ck_nt;
                    newCTRow["t_tien2"] = drow["t_tien2"];
                    newCTRow["t_tien_nt2"] = drow["t_tien_nt2"];
                    newCTRow["t_thue"] = drow["t_thue"];
                    newCTRow["t_thue_nt"] = drow["t_thue_nt"];
                    newCTRow["t_tt"] = drow["t_tt"];
                    newCTRow["t_tt_nt"] = drow["t_tt_nt"];
                    newCTRow["t_tien_sau_ck"] = drow["t_tien_sau_ck"];
                    newCTRow["t_tien_sau_ck_nt"] = drow["t_tien_sau_ck_nt"];
                    dt.Rows.Add(newCTRow);
                }
                // Commits the table inside the report check, whether or not a row was added.
                dt.AcceptChanges();
            }
        }

        /// <summary>
        /// Enables the multi-voucher preview button only when the newly active report has is_rptlt
        /// equal to 1. With no active record the button keeps its state.
        /// </summary>
        private void XGReport_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            DataRecord dr = (DataRecord)((Infragistics.Windows.DataPresenter.DataPresenterBase)this.GridSearch.XGReport).ActiveRecord;
            if (dr == null)
                return;
            DataRowView drv = dr.DataItem as DataRowView;
            this.BtnXemLT.IsEnabled = DalnoLio.Sys.Data.ToInt(drv["is_rptlt"]) == 1;
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click runs the same path as the preview button.
            BtnXem_Click(null, null);
        }

        /// <summary>
        /// The only check is that the signing date parses; an invalid date shows message 2024 and
        /// stops the action.
        /// </summary>
        private bool CheckValid()
        {
            if (!this.txtNgay_ky.IsValueValid)
            {
                DalnoLio.ExMessageBox.Show(2024, "Ngày ký không hợp lệ!",
                MessageBoxButton.OK, MessageBoxImage.Asterisk,
                MessageBoxResult.OK);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Zeroes price and amount columns in every table of the grid source just before output.
        /// gia, gia_nt, tien and tien_nt are cleared except on rows whose stt_rec0 is "999"; in
        /// tables without stt_rec0 they are cleared on all rows. t_tien and t_tien_nt are cleared
        /// on every row.
        /// </summary>
        private void UpdateEmptyVonToDataPrint()
        {
            DataSet ds = GridSearch.DSource;
            string[] columns = new string[] { "gia", "gia_nt", "tien", "tien_nt", "t_tien", "t_tien_nt" };
            foreach (DataTable dt in ds.Tables)
            {
                // Rows are copied into an array first so the column loop walks a fixed list while
                // cells are written.
                DataRow[] rows = dt.Rows.Cast<DataRow>().ToArray();
                foreach (string col in columns)
                {
                    if (dt.Columns.Contains(col))
                        foreach (var dr in rows)
                        {
                            // Example: a row with stt_rec0 "999", tien 300 and t_tien 900 keeps
                            // tien 300 but gets t_tien 0; any other row gets both set to 0.
                            if ((!dt.Columns.Contains("stt_rec0") || dr["stt_rec0"].ToString().Trim() != "999") || col.StartsWith("t_"))
                                dr[col] = 0;
                        }
                }
            }
        }
    }
}
