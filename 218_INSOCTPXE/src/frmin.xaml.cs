/*
 * Prepares and runs printing, preview and PDF export for the current transaction record and, in
 * batch form, for every header row of the transaction. The constructor copies StartUpTrans.DsTrans
 * into dsSource, adds print-only columns and a TableInfo table, and hands the result to
 * GridSearch, where the user picks a report template. Form_Loaded binds a per-record
 * print-settings row (PhIn) as DataContext and seeds StartUpTrans.PhinInfo for the other records.
 * Each button handler reads its settings back in the same order: it validates, reads so_dong_in,
 * calls SetPhIn, updates dsSource or GridSearch.DSource, pads detail rows, zeroes amount columns,
 * and then calls a GridSearch print, preview or export method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JalroTra;
using FrmLogin = INCTPXE.FrmLogin;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using SmVoucherLib;
using static SmReport.Report;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Diagnostics;
using System.Windows;

namespace INSOCTPXE
{
    /// <summary>
    /// Interaction logic for frmin.xaml
    /// </summary>
    public partial class FrmIn 
    {
        /// <summary>
        /// Set once in the constructor. It picks the template group name there and decides in
        /// Form_Loaded whether so02 comes from so_lien_hd or from DmctInfo.
        /// </summary>
        private bool IsND51;
        /// <summary>
        /// Working print data. Table 0 holds headers and table 1 holds details, and both default
        /// views are filtered to one stt_rec. TableInfo is appended as the last table. Because this
        /// is a Copy, rows added for printing do not reach DsTrans, and row i still names the same
        /// record in both sets.
        /// </summary>
        private DataSet dsSource = new DataSet();
        /// <summary>
        /// Minimum number of detail lines on a printout. It starts from DmctInfo, every action
        /// re-reads it from txtso_dong, and InsertRowCT and InsertSubRowLT pad up to it.
        /// </summary>
        private int so_dong_in = 1;
        public FrmIn(bool isND51)
        {
            InitializeComponent();
            IsND51 = isND51;
            // Convert.ToInt16 throws if the configured value is not numeric or falls outside the
            // Int16 range.
            so_dong_in = Convert.ToInt16(StartUpTrans.DmctInfo["so_dong_in"]);
            #region Init

            // Reads the stored row for the current stt_rec so that blank ma_file and mau_hd on the
            // header can be filled from it.
            System.Data.SqlClient.SqlCommand cmdPH85 = new System.Data.SqlClient.SqlCommand("SELECT * FROM v_ph85 WHERE stt_rec = @stt_rec");
            cmdPH85.Parameters.AddWithValue("@stt_rec", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
            DataTable dtPH85 = JalroTra.Sql.ExcuteReader(cmdPH85).Tables[0];
            // Fallback chain for ma_file: keep the header value, else take the v_ph85 value, else
            // take rep_file when that is blank too. The code expects v_ph85 to return at least one
            // row, because Rows[0] is read unconditionally.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString().Trim())) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"] = dtPH85.Rows[0]["ma_file"].ToString().Trim().Equals("") ? StartUpTrans.CommandInfo["rep_file"].ToString() : dtPH85.Rows[0]["ma_file"];
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hd"].ToString().Trim())) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hd"] = dtPH85.Rows[0]["mau_hd"];

            // With isND51 the template list follows the record's own ma_file, which may have just
            // been filled above. Otherwise it uses the command's rep_file.
            if (isND51) GridSearch.ReportGroupName = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString(); 
            else GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            GridSearch.XGReport.RecordActivated += XGReport_RecordActivated;
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            GridSearch.PrepairDesignDsSource += GridSearch_PrepairDesignDsSource;
            // Any Loai_ngay_ky other than "0" means Form_Loaded computes the sign date, so the
            // field is locked.
            if (StartUpTrans.Loai_ngay_ky != "0") this.txtNgay_ky.IsEnabled = false;
            String sv_M_VIEW_LT = JalroTra.Sys.Option["M_VIEW_LT"].ToString().Trim();
            // With M_VIEW_LT "0" the batch-preview button is hidden. Its grid column collapses to
            // width 0, the window shrinks by the button width plus 12, and the button leaves the
            // tab order.
            if (sv_M_VIEW_LT.Equals("0"))
            {
                this.Width = this.Width - this.BtnXemLT.Width - 12;
                System.Windows.Controls.Grid parentBtnXemLT = this.BtnXemLT.Parent as System.Windows.Controls.Grid;
                int column = System.Windows.Controls.Grid.GetColumn(this.BtnXemLT);
                parentBtnXemLT.ColumnDefinitions[column].Width = new GridLength(0);
                this.BtnXemLT.IsTabStop = false;
            }
            if (StartUpTrans.Loai_ngay_ky != "0") this.txtNgay_ky.IsEnabled = false;
            dsSource = StartUpTrans.DsTrans.Copy();
            StartUp.GetDmnt(dsSource);

            // Print-only columns. so_lien holds the current copy number, so_ct_goc the text from
            // txtctu0, and ban_sao the copy label set by the print loops. tag 1 marks padding rows
            // added by InsertRowCT, and stt is the printed line number. Their defaults are applied
            // to existing rows when each column is added.
            DataColumn dataColumn;
            ///so lien
            dataColumn = new DataColumn("so_lien", typeof(int));
            dataColumn.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(dataColumn);
            ///so_ct_goc
            dataColumn = new DataColumn("so_ct_goc", typeof(int));
            dataColumn.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(dataColumn);
            ///ban_sao
            dataColumn = new DataColumn("ban_sao", typeof(string));
            dataColumn.DefaultValue = "";
            dsSource.Tables[0].Columns.Add(dataColumn);
            ///Tag
            dataColumn = new DataColumn("tag", typeof(int));
            dataColumn.DefaultValue = 0;
            dsSource.Tables[1].Columns.Add(dataColumn);
            ///Stt
            dataColumn = new DataColumn("stt", typeof(string));
            dataColumn.DefaultValue = "";
            dsSource.Tables[1].Columns.Add(dataColumn);

            // These columns are added only when the transaction set lacks them, so values it
            // already carries are kept. nguoi_nhan_hang defaults to the current record's ong_ba.
            if (!dsSource.Tables[0].Columns.Contains("ngay_ky_phieu")) dsSource.Tables[0].Columns.Add("ngay_ky_phieu", typeof(DateTime));
            if (!dsSource.Tables[0].Columns.Contains("nguoi_lap_phieu")) dsSource.Tables[0].Columns.Add("nguoi_lap_phieu");
            if (!dsSource.Tables[0].Columns.Contains("nguoi_nhan_hang"))
            {
                dataColumn = new DataColumn("nguoi_nhan_hang");
                dataColumn.DefaultValue = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"];
                dsSource.Tables[0].Columns.Add(dataColumn);
            }
            if (!dsSource.Tables[0].Columns.Contains("ho_ten_thukho_xuat")) dsSource.Tables[0].Columns.Add("ho_ten_thukho_xuat");
            if (!dsSource.Tables[0].Columns.Contains("ho_ten_thukho_nhap")) dsSource.Tables[0].Columns.Add("ho_ten_thukho_nhap");
            // DefaultView[0].DataView is the whole unfiltered detail view at this point, so every
            // detail row gets the current header's ma_kho and ma_khon. An empty detail table makes
            // DefaultView[0] throw.
            foreach (DataRowView dtv in dsSource.Tables[1].DefaultView[0].DataView)
            {
                dtv["ma_kho"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString();
                dtv["ma_khon"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_khon"].ToString();
            }

            // Both views are narrowed to the current stt_rec so that DefaultView[0] of table 0 is
            // that record's header for every later step.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            // TableInfo goes last. LoadDsSourceLT relies on this when it passes Tables.Count - 1
            // to InsertSubRowLT for the data set it builds.
            dsSource.Tables.Add(CreateTableInfo());
            this.GridSearch.DSource = dsSource;

            ///Init BtnExport
            if (StartUpTrans.M_LAN.Equals("V"))
                this.btnExport.Content = JalroTra.Sys.Var.M_EXPORT_SIGN;
            else
                this.btnExport.Content = JalroTra.Sys.Var2["M_EXPORT_SIGN"].ToString();
            #endregion
        }
        ///
        private void GridSearch_PrepairDesignDsSource(object sender, EventArgs e)
        {
            // Builds table1's schema by running GetDsSourceLT on an empty clone with "NONE". If
            // DSource has no table1, a copy of the schema is added. If table1 exists, only columns
            // it lacks are added and existing ones keep their types.
            DataSet ds = StartUp.GetDsSourceLT(StartUpTrans.DsTrans.Clone(), "NONE");
            if (!GridSearch.DSource.Tables.Contains("table1"))
                GridSearch.DSource.Tables.Add(ds.Tables["table1"].Clone());
            else
            {
                foreach (DataColumn dtc in ds.Tables["table1"].Columns)
                {
                    if (!GridSearch.DSource.Tables["table1"].Columns.Contains(dtc.ColumnName))
                        GridSearch.DSource.Tables["table1"].Columns.Add(dtc.ColumnName, dtc.DataType);
                }
            }
        }
        #region Event
        /// <summary>
        /// Sets the title through Cat_Dau and gets the stored print settings for the record. When
        /// none exist it builds a default row. so01 is 0, so03 is so_dong_in, gc02 is ong_ba, and
        /// gc03 and gc04 are the keepers returned for ma_kho and ma_khon.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = LorlaNor.SysFunc.Cat_Dau(Title);
            DataTable dt = StartUpTrans.GetPhIn();
            DataRow dr = null;
            if (dt.Rows.Count == 0)
            {
                dr = dt.NewRow();
                StartUpTrans.UpdateDefaultPhIn(dr);
                dr["ma_ct"] = StartUpTrans.Ma_ct;
                dr["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                dr["so01"] = 0;

                // This so02 is provisional, because the branch below overwrites so02 on every
                // load.
                dr["so02"] = dsSource.Tables[0].DefaultView[0]["so_lien_hd"];
                dr["so03"] = so_dong_in;
                dr["gc02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"].ToString();
                String ma_kho = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim();
                dr["gc03"] = StartUpTrans.GetThu_kho(ma_kho);
                String ma_khon = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_khon"].ToString().Trim();
                dr["gc04"] = StartUpTrans.GetThu_kho(ma_khon);
                dt.Rows.Add(dr);
            }
            // Either the saved settings row or the default row just added. Every field below is
            // bound through DataContext to this row.
            dr = dt.Rows[0];
            // "1" takes ngay_lct, "2" takes ngay_ct and "3" takes today's date. Any other value
            // leaves the stored sign date as it is, and only "0" keeps the field editable.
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
            }
            // so02 takes the record's so_lien_hd only on an ND51 form not opened with from_dmqs
            // "1". Otherwise it takes the document type's so_lien.
            if (IsND51
                && (!StartUp.qsResult["from_dmqs"].ToString().Equals("1")))
            {
                dr["so02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
            }
            else
            {
                dr["so02"] = StartUpTrans.DmctInfo["so_lien"];
            }
            this.DataContext = dt;
            this.txtctu0.Focus();

            // Activates the first template when none is active, so the checks below and the button
            // handlers have a record to read.
            if (GridSearch.XGReport.ActiveRecord == null)
            {
                if (GridSearch.XGReport.Records.Count > 0) GridSearch.XGReport.Records.DataPresenter.ActiveRecord = GridSearch.XGReport.Records[0] as DataRecord;
            }
            #region IsRptLt
            if (GridSearch.XGReport.Records.DataPresenter.ActiveRecord != null) GridSearch.XGReport.Records.DataPresenter.ActiveCell = (GridSearch.XGReport.Records.DataPresenter.ActiveRecord as DataRecord).Cells[0];
            // With nd51 "1" the copy count is fixed to so_lien_hd and read-only. Otherwise it
            // shows the editable default so_lien. Unlike XGReport_RecordActivated, this check
            // ignores from_dmqs.
            if (GridSearch.XGReport.ActiveRecord != null
                || (GridSearch.XGReport.ActiveRecord != null && GridSearch.XGReport.ActiveRecord.RecordType == RecordType.DataRecord))
            {
                DataRowView drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                String nd51 = drv["nd51"].ToString();
                if (nd51 == "1")
                {
                    txtlien.IsReadOnly = true;
                    txtlien.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
                }
                else
                {
                    txtlien.IsReadOnly = false;
                    txtlien.Text = StartUpTrans.DmctInfo["so_lien"].ToString().Trim();
                }
            }
            #endregion

            // Seeds PhinInfo for every other record, so that the batch paths calling
            // UpdateFromPhIn with PhinInfo find a settings row per stt_rec.
            UpdateToPhin_Inlt();
        }

        /// <summary>
        /// For each DsTrans header whose trimmed stt_rec is non-blank and not yet in PhinInfo, this
        /// builds a PhinInfo row with the same defaults Form_Loaded uses. Existing PhinInfo rows
        /// are left alone. The new rows are merged in one step, and MissingSchemaAction.Ignore
        /// keeps PhinInfo's schema unchanged.
        /// </summary>
        private void UpdateToPhin_Inlt()
        {
            var columns = new string[] { "stt_rec", "ma_ct", "so01", "so02", "so03", "gc02", "gc03", "gc04", "nguoi_lap_phieu", "ngay_ky_phieu" };
            DataRow[] drs = StartUpTrans.DsTrans.Tables[0].AsEnumerable()
                .Where(x => x["stt_rec"].ToString().Trim() != "" && !StartUpTrans.PhinInfo.Rows.Cast<DataRow>().Any(y => x["stt_rec"].ToString().Trim() == y["stt_rec"].ToString().Trim()))
                .Select(x =>
                    {
                        DataRow dr = StartUpTrans.PhinInfo.NewRow();
                        foreach (string col in columns)
                        {
                            switch (col)
                            {
                                case "so01": dr[col] = 0; break;
                                case "so02": dr[col] = x["so_lien_hd"]; break;
                                case "gc02": dr[col] = x["ong_ba"].ToString(); break;
                                case "so03": dr[col] = so_dong_in; break;
                                case "gc03": dr["gc03"] = StartUpTrans.GetThu_kho(x["ma_kho"].ToString().Trim()); break;
                                case "gc04": dr["gc04"] = StartUpTrans.GetThu_kho(x["ma_khon"].ToString().Trim()); break;
                                case "stt_rec": dr[col] = x[col]; break;
                                case "ma_ct": dr[col] = StartUpTrans.Ma_ct; break;
                                // The sign date follows the same Loai_ngay_ky rule as Form_Loaded.
                                // For any value outside "1" to "3" the column keeps its default.
                                case "ngay_ky_phieu":
                                    switch (StartUpTrans.Loai_ngay_ky)
                                    {
                                        case "1": dr["ngay_ky_phieu"] = x["ngay_lct"]; break;
                                        case "2": dr["ngay_ky_phieu"] = x["ngay_ct"]; break;
                                        case "3": dr["ngay_ky_phieu"] = DateTime.Now.Date; break;
                                    }
                                    break;
                                // The user's Comment becomes nguoi_lap_phieu only when
                                // La_nguoi_lap_phieu is set. Otherwise the column stays at its
                                // default.
                                case "nguoi_lap_phieu": if (JalroTra.Sys.User.La_nguoi_lap_phieu) dr["nguoi_lap_phieu"] = JalroTra.Sys.User.Comment; break;
                            }
                        }
                        return dr;
                    }).ToArray();
            // CopyToDataTable throws on an empty sequence, so the merge runs only when at least
            // one new row was built.
            if (drs.Count() > 0) StartUpTrans.PhinInfo.Merge(drs.CopyToDataTable(), false, MissingSchemaAction.Ignore);
        }

        /// <summary>
        /// Runs whenever a template row becomes active. Group rows and a null record are ignored,
        /// so the two controls keep their previous state.
        /// </summary>
        private void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null || GridSearch.XGReport.ActiveRecord.RecordType != RecordType.DataRecord) return;
            DataRowView rowView = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            #region IsRptLt
            // The batch-preview button is enabled only for templates whose is_rptlt is 1.
            BtnXemLT.IsEnabled = JalroTra.Sys.Data.ToInt(rowView["is_rptlt"]) == 1;
            String nd51 = rowView["nd51"].ToString();
            // Same rule as Form_Loaded plus a from_dmqs check. For ND51 templates not opened from
            // that source, txtlien is locked to the record's so_lien_hd.
            if ((nd51 == "1")
                && (!StartUp.qsResult["from_dmqs"].ToString().Equals("1")))
            {
                txtlien.IsReadOnly = true;
                txtlien.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
            }
            else
            {
                txtlien.IsReadOnly = false;
                txtlien.Text = StartUpTrans.DmctInfo["so_lien"].ToString().Trim();
            }
            #endregion

        }

        /// <summary>
        /// A single-row table whose only column, M_Ten_CTY, defaults to the system variable. NewRow
        /// applies that default, so the added row carries the value without setting it explicitly.
        /// </summary>
        private DataTable CreateTableInfo()
        {
            DataTable tbl = new DataTable();
            tbl.TableName = "TableInfo";
            DataColumn dtc = new DataColumn("M_Ten_CTY", typeof(String));
            dtc.DefaultValue = JalroTra.StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString();
            tbl.Columns.Add(dtc);
            var row = tbl.NewRow();
            tbl.Rows.Add(row);
            return tbl;
        }

        /// <summary>
        /// Pads the current record's details to so_dong_in lines. If the filtered view already
        /// holds a tag 1 row, the method returns at once, so repeated calls in the print loops add
        /// no more rows. Otherwise visible rows get stt 1..n in view order. Example: with 3 rows
        /// and so_dong_in 10, the rows get stt 1, 2 and 3, and 7 rows are added with stt_rec0 "999"
        /// and tag 1, keeping stt "".
        /// </summary>
        private void InsertRowCT(String nd51)
        {
            DataRow[] drs = dsSource.Tables[1].DefaultView.ToTable().Select("tag = 1");
            if (drs.Count() > 0) return;
            String stt_rec = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString();
            Int32 stt = 1;
            foreach (DataRowView drv in dsSource.Tables[1].DefaultView)
            {
                drv["stt"] = stt;
                stt++;
            }

            Int32 rowCount = dsSource.Tables[1].DefaultView.Count;
            if (rowCount < so_dong_in)
            {
                for (int i = rowCount; i < so_dong_in; i++)
                {
                    DataRow dr = dsSource.Tables[1].NewRow();
                    dr["stt_rec"] = stt_rec;
                    dr["stt_rec0"] = "999";
                    dr["tag"] = 1;
                    dsSource.Tables[1].Rows.Add(dr);
                }
            }

            // Adding rows leaves the view in place, but the filter and sort are re-set and the set
            // is re-assigned to DSource so the grid and report see the padded view.
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            this.GridSearch.DSource = dsSource;
        }
        /// <summary>
        /// Prints the current record. It needs a valid sign date and an active template. Under
        /// per-unit licensing, a record whose ma_dvcs differs from SysObj.M_ma_dvcs only shows a
        /// message. Settings are saved with SetPhIn before any data is built.
        /// </summary>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            if (GridSearch.XGReport.ActiveRecord == null) return;

            if (Checker.IsLicByUnit()
                && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                so_dong_in = (Int32)txtso_dong.nValue;
                StartUpTrans.SetPhIn(this.DataContext as DataTable);

                #region IsSelectedInlt
                // LT templates bypass the copy loop. The LT data for this stt_rec is loaded,
                // printed once and the dialog closes.
                if (GridSearch.IsSelectedInlt)
                {
                    LoadDsSourceLT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                    UpdateEmptyVonToDataPrint();
                    this.GridSearch.V_In(1);
                    this.Close();
                    return;
                }
                #endregion

                String table = "Table", table1 = "Table1";
                DataRowView drvRow = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                String mau_tu_in = drvRow["mau_tu_in"].ToString();
                String nd51 = drvRow["nd51"].ToString();
                if (nd51.Equals("1"))
                {
                    table = "Table";
                    table1 = "Table1";
                }
                dsSource.Tables[0].TableName = table;
                dsSource.Tables[1].TableName = table1;
                // When txtlien has no value, nothing is printed and the dialog just closes.
                if (txtlien.Value != null)
                {
                    // Copies the settings fields gc02, gc03 and gc04 into the header's
                    // nguoi_nhan_hang and keeper name columns before printing.
                    StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04");
                    int sl_in = 0;
                    int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"].ToString().Trim(), out sl_in);
                    // A self-print (mau_tu_in "1") ND51 record that already has sl_in above 0
                    // needs a login to reprint. A failed login returns with the dialog still open.
                    if (mau_tu_in == "1" && nd51 == "1" && sl_in > 0)
                    {
                        FrmLogin lf = new FrmLogin();
                        lf.ShowDialog();
                        if (!lf.IsLogined) return;
                    }
                    int ii = 1;
                    int so_lien_in_tu = 0;
                    int so_lien_xML = 0;
                    int so_lien = 0;
                    // so_lien comes from GetSo_lien for this template and record. so_lien_in_tu is
                    // the record's so_lien_hd, and so_lien_xML is the document type's
                    // so_lien_xac_minh, which is 0 when not numeric.
                    so_lien = Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
                    int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien_in_tu);
                    int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out so_lien_xML);
                    // When so_lien exceeds so_lien_in_tu, the label is set once here and the loop
                    // never clears it, so every pass prints it.
                    if (so_lien > so_lien_in_tu) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                    int so_lien_first = Convert.ToInt16(Math.Ceiling(System.Convert.ToDouble(txtlien.Text) / System.Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                    while (ii <= so_lien_first)
                    {
                        dsSource.Tables[0].DefaultView[0]["so_lien"] = ii;
                        if (!(so_lien > so_lien_in_tu))
                        {
                            // Example with so_lien 1 and so_lien_in_tu 3 over 4 passes: pass 1 has
                            // the label, passes 2 and 3 have none, and pass 4 has it because 4 >
                            // 3.
                            if (ii <= so_lien || ii > so_lien_in_tu) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                            else dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                        }
                        InsertRowCT(nd51);
                        UpdateEmptyVonToDataPrint();
                        // The second argument is true only for passes up to so_lien_xML that carry
                        // no copy label.
                        GridSearch.V_In(1, (so_lien_xML >= ii && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString())));
                        ii++;
                    }
                    // The print count is stored only for ND51 templates and only when
                    // PrintSuccess, as left by the last pass, is set. sl_in is then re-read so the
                    // next print of this record in the session needs a login.
                    if (nd51 == "1" && GridSearch.PrintSuccess)
                    {
                        String stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        StartUpTrans.UpdateSl_in(stt_rec1, drvRow["id"].ToString(), txtlien.Text);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = StartUpTrans.GetSl_in(stt_rec1);
                    }
                }
                this.Close();
            }
        }
        /// <summary>
        /// Prints every header row in dsSource. The unit check here covers the whole DSource
        /// through IsValidUnit2Print instead of the single-record ma_dvcs test.
        /// </summary>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            if (GridSearch.XGReport.ActiveRecord == null) return;

            if (!Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                so_dong_in = (Int32)txtso_dong.nValue;
                StartUpTrans.SetPhIn(this.DataContext as DataTable);

                // LT templates print all records in one call, using the stt_rec list built by
                // GetSttList.
                if (GridSearch.IsSelectedInlt)
                {
                    LoadDsSourceLT(StartUp.GetSttList(StartUpTrans.DsTrans));
                    UpdateEmptyVonToDataPrint();
                    this.GridSearch.V_In(1);
                    Close();
                    return;
                }

                String table = "Table", table1 = "Table1";
                DataRowView drvRow = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                String p_nd51 = drvRow["nd51"].ToString();
                String nd51;
                if (p_nd51.Equals("1"))
                {
                    table = "Table";
                    table1 = "Table1";
                }
                dsSource.Tables[0].TableName = table;
                dsSource.Tables[1].TableName = table1;

                String mau_tu_in = drvRow["mau_tu_in"].ToString();
                bool hasHDDT = false;
                // Rows from index 1 onward are scanned. Any row whose tinh_trang_hddt is not "0"
                // makes an ND51 self-print template ask for a login before the batch starts.
                for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
                {
                        
                    if (!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString()
                        .Equals("0"))
                    {
                        hasHDDT = true;
                        break;
                    }
                }
                if (hasHDDT)
                {
                    nd51 = drvRow["nd51"].ToString();
                    if (mau_tu_in == "1"
                        && nd51 == "1")
                    {
                        FrmLogin lf = new FrmLogin();
                        lf.ShowDialog();
                        if (!lf.IsLogined) return;
                    }

                }
                
                // With IsQLHD set, self-print templates cannot be batch printed. The message shows
                // and the dialog stays open.
                if (StartUp.IsQLHD && mau_tu_in == "1")
                {
                    ExMessageBox.Show(1145, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                    
                
                string M_IN_HOI_CK = JalroTra.StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString();
                // With M_IN_HOI_CK "1" batch printing happens only when the user confirms; when
                // not confirmed the dialog closes without printing.
                {
                    if (M_IN_HOI_CK != "1" || ExMessageBox.Show(1150, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        if (txtlien.Value != null)
                        {
                            //So chung tu lap
                            int iRow = FrmINSOCTPXE.iRow;
                            int ii = 1;
                            List<int> so_lien = new List<int>();
                            // Every header gets the same so_ct_goc. AcceptChanges then marks the
                            // rows unchanged.
                            for (int i = 0; i < dsSource.Tables[0].Rows.Count; i++)
                           {
                                dsSource.Tables[0].Rows[i]["so_ct_goc"] = txtctu0.Text;
                            }
                            dsSource.Tables[0].AcceptChanges();

                            // The pass count is taken once from the active template and the copy
                            // count, and it applies to every record in the batch.
                            int so_lien_first = Convert.ToInt16(Math.Ceiling(System.Convert.ToDouble(txtlien.Text) / System.Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                            int so_lien_xML = 0;
                            int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out so_lien_xML);

                            ii = 1;
                            for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
                            {
                                if (p_nd51 == "1" && dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Trim().Equals("1")) { 
                                    string stt_rec2 = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                                }
                            }

                            // Applies each record's PhinInfo settings to all header rows at once.
                            // UpdateToPhin_Inlt must have run first so each stt_rec has a settings
                            // row.
                            StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, dsSource.Tables[0], "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04");
                            bool b = false;
                            int i2 = 1;
                            // Walks rows from index 1 onward. Rows with status "3" are skipped,
                            // and so are rows from another unit unless their sd_hddt_yn is "0".
                            while (i2 < dsSource.Tables[0].Rows.Count)
                            {
                                ii = 1;
                                String ma_dvcs_c1 = JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim();
                                String Ma_dvcs_dt = dsSource.Tables[0].Rows[i2]["Ma_dvcs"].ToString().Trim();
                                if (dsSource.Tables[0].Rows[i2]["status"].ToString() == "3" || (ma_dvcs_c1 != Ma_dvcs_dt && !dsSource.Tables[0].Rows[i2]["sd_hddt_yn"].ToString().Equals("0")) )
                                {
                                    i2++;
                                    continue;
                                }

                                while (ii <= so_lien_first)
                                {

                                    // Re-filtering both views to this stt_rec makes DefaultView[0]
                                    // and InsertRowCT act on this record for the pass.
                                    String stt_rec = dsSource.Tables[0].Rows[i2]["stt_rec"].ToString();
                                    dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                                    // GetSo_lien is read once per record on its first pass. Later
                                    // passes use the last element of the list.
                                    if (ii == 1)
                                    {
                                        so_lien.Add(Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, stt_rec)));
                                    }

                                    if (dsSource.Tables[0].Rows[i2]["status"].ToString() != "3")
                                    {
                                        int so_lien_c = so_lien[so_lien.Count - 1];
                                        int so_lien_in_tu = 0;
                                        int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien_in_tu);
                                        // Same copy-label rule as the single print. Here the
                                        // so_lien column holds the pass count, not the pass
                                        // number.
                                        if (so_lien_c > so_lien_in_tu) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                        else
                                        {
                                            if (ii <= so_lien_c || ii > so_lien_in_tu) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                            else dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                                        }
                                        dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_first;
                                        int sl_in = 0;
                                        // Reads sl_in from DsTrans by the same index i2, which
                                        // works because dsSource is a Copy with matching row
                                        // order.
                                        int.TryParse(StartUpTrans.DsTrans.Tables[0].Rows[i2]["sl_in"].ToString().Trim(), out sl_in);
                                        // b is shared by the whole batch, so at most one login is
                                        // requested even if several records were printed before. A
                                        // failed login returns without restoring the view filters.
                                        if (mau_tu_in == "1" && p_nd51 == "1" && sl_in > 0 && !b)
                                        {
                                            FrmLogin lf = new FrmLogin();
                                            lf.ShowDialog();
                                            if (!lf.IsLogined) return;
                                            b = true;
                                        }
                                        InsertRowCT(p_nd51);
                                        UpdateEmptyVonToDataPrint();
                                        GridSearch.V_In(1, (so_lien_xML >= ii && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString())));
                                        
                                        // The print count is recorded after the first pass of each
                                        // self-printed voucher, or each e-invoice voucher on a type 2
                                        // ND51 template, only.
                                        if ((mau_tu_in == "1" || (mau_tu_in == "2" && p_nd51 == "1" && dsSource.Tables[0].Rows[i2]["sd_hddt_yn"].ToString().Trim().Equals("1"))) && ii == 1 && GridSearch.PrintSuccess)
                                        {
                                            StartUpTrans.UpdateSl_in(stt_rec, drvRow["id"].ToString(), txtlien.Text);
                                            StartUpTrans.DsTrans.Tables[0].Rows[i2]["sl_in"] = StartUpTrans.GetSl_in(stt_rec);
                                        }
                                    }
                                    ii++;
                                }
                                i2++;
                            }
                            // Restores both views to the record at FrmINSOCTPXE.iRow after the
                            // batch.
                            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                        }
                    }
                }
                this.Close();
            }
        }
        /// <summary>
        /// Previews the current record with the same checks and settings save as BtnIn_Click, but
        /// leaves the dialog open.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            if (GridSearch.XGReport.ActiveRecord == null) return;

            if (Checker.IsLicByUnit()
                && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                so_dong_in = (Int32)txtso_dong.nValue;
                StartUpTrans.SetPhIn(this.DataContext as DataTable);

                // LT templates preview the LT data for this stt_rec instead of dsSource.
                if (GridSearch.IsSelectedInlt)
                {
                    LoadDsSourceLT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                    UpdateEmptyVonToDataPrint();
                    this.GridSearch.V_Xem();
                    return;
                }

                StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04");
                View();
            }
        }
        /// <summary>
        /// Builds dsSource for a single preview. Any so_lien above 0 from GetSo_lien sets the copy
        /// label, and nothing here clears it.
        /// </summary>
        private void View()
        {
            String table = "Table", table1 = "Table1";
            DataRowView drvRow = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            String nd51 = drvRow["nd51"].ToString();
            if (nd51.Equals("1"))
            {
                table = "Table";
                table1 = "Table1";
            }
            dsSource.Tables[0].TableName = table;
            dsSource.Tables[1].TableName = table1;

            int so_lien = Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
            if (so_lien > 0) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
            dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
            InsertRowCT(nd51);
            UpdateEmptyVonToDataPrint();
            GridSearch.V_Xem();
        }
        /// <summary>
        /// Double-clicking a template runs the preview. The handler ignores its arguments, so nulls
        /// are passed.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BtnXem_Click(null, null);
        }
        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Exports the current record to PDF under the name from GetFileNameExportWithSignature. It
        /// runs only when exactly one header is visible in the view and closes nothing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            if (Checker.IsLicByUnit()
                && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                so_dong_in = (Int32)txtso_dong.nValue;
                StartUpTrans.SetPhIn(this.DataContext as DataTable);

                String table = "Table", table1 = "Table1";
                DataRowView drvRow = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                String nd51 = drvRow["nd51"].ToString();
                if (nd51.Equals("1"))
                {
                    table = "Table";
                    table1 = "Table1";
                }
                dsSource.Tables[0].TableName = table;
                dsSource.Tables[1].TableName = table1;

                if (dsSource.Tables[0].DefaultView.Count == 1)
                {
                    String fileName = StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);
                    // The window handle is passed to V_XuatPdf, which takes it as a parameter.
                    IntPtr hwnd = new WindowInteropHelper(this).Handle;

                    #region IsSelectedInlt
                    if (GridSearch.IsSelectedInlt)
                        LoadDsSourceLT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                    else 
                        StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04");
                    // Passes "0" as the nd51 argument regardless of the template.
                    InsertRowCT("0");
                    UpdateEmptyVonToDataPrint();
                    GridSearch.V_XuatPdf(fileName, hwnd);
                    #endregion
                }
            }
        }

        /// <summary>
        /// Checks the sign date, saves the settings, then runs the batch PDF export.
        /// </summary>
        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            so_dong_in = (Int32)txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            ExportPDT_LT();
        }
        /// <summary>
        /// Builds the base PDF name as ngay_ct in yyyyMMdd, ma_qs and so_ct joined by underscores.
        /// For example, ma_qs "AB " and so_ct " 12" give "&lt;yyyyMMdd&gt;_AB_12" after trimming,
        /// and DeleteSpecialCharacter then filters it. ngay_ct must convert to DateTime.
        /// </summary>
        public string GetFilePDFName(DataRow dr)
        {
            string s_GetFilePDFName = "";
            s_GetFilePDFName = string.Format("{0}_{1}_{2}", Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"), dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());
            return LorlaNor.SysFunc.DeleteSpecialCharacter(JalroTra.StartupBase.SysObj, s_GetFilePDFName);
        }
        /// <summary>
        /// Batch PDF export into a folder the user picks. The pre-checks match BtnInLT_Click,
        /// except that a unit mismatch returns without closing. Each kept record is exported once,
        /// using the LT path or dsSource depending on IsSelectedInlt. Once a folder was chosen, the
        /// user is offered to open it. The dialog closes unless an early return fires.
        /// </summary>
        public void ExportPDT_LT()
        {
            if (!Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            bool setPath = false;
            String path = "";
            String table = "Table", table1 = "Table1";
            DataRowView drvRow = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            String nd51 = drvRow["nd51"].ToString();
            if (nd51.Equals("1"))
            {
                table = "Table";
                table1 = "Table1";
            }
            dsSource.Tables[0].TableName = table;
            dsSource.Tables[1].TableName = table1;

            String mau_tu_in = drvRow["mau_tu_in"].ToString();
            bool hasHDDT = false;
            // Same scan as the batch print. Rows from index 1 onward with a non-"0"
            // tinh_trang_hddt trigger the upfront login for ND51 self-print templates.
            for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
            {
                if (!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString()
                    .Equals("0"))
                {
                    hasHDDT = true;
                    break;
                }
            }
            if (hasHDDT)
            {
                nd51 = drvRow["nd51"].ToString();
                if (mau_tu_in == "1"
                    && nd51 == "1")
                {
                    FrmLogin lf = new FrmLogin();
                    lf.ShowDialog();
                    if (!lf.IsLogined) return;
                }

            }

            // With IsQLHD set, self-print templates cannot be batch exported. The message shows
            // and the dialog stays open.
            if (StartUp.IsQLHD && mau_tu_in == "1")
            {
                ExMessageBox.Show(1147, "Có chứng từ thuộc mẫu hóa đơn tự in, không xuất PDF liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            string M_IN_HOI_CK = JalroTra.StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString();
            // Export runs only when a folder is chosen and, with M_IN_HOI_CK "1", the user confirms.
            // In all other cases the dialog just closes.
            {
                #region IsXuatPDF
                if (M_IN_HOI_CK != "1" || ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Cancelling the folder dialog skips the export, and setPath stays false so no
                    // open-folder prompt appears.
                    using (FolderBrowserDialog fbd = new FolderBrowserDialog())
                    {
                        fbd.RootFolder = Environment.SpecialFolder.MyComputer;
                        DialogResult result = fbd.ShowDialog();
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            // Applies the PhinInfo settings to all header rows before the loop, as
                            // in the batch print.
                            StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, dsSource.Tables[0], "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04");
                            path = fbd.SelectedPath;
                            List<int> so_lien = new List<int>();
                            int ii1 = 0;
                            int i = 1;
                            while (i < dsSource.Tables[0].Rows.Count)
                            {
                                String ma_dvcs_c = JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim();
                                String Ma_dvcs_dt = dsSource.Tables[0].Rows[i]["Ma_dvcs"].ToString().Trim();
                                // Same skip rule as the batch print: status "3", or another unit
                                // unless sd_hddt_yn is "0".
                                if (dsSource.Tables[0].Rows[i]["status"].ToString() == "3" || (ma_dvcs_c != Ma_dvcs_dt && !dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0")))
                                {
                                    i++;
                                    continue;
                                }

                                String strFilePath = path;
                                string stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                                string strFileName = GetFilePDFName(dsSource.Tables[0].Rows[i]);

                                // LT templates rebuild GridSearch.DSource for just this stt_rec
                                // and export it under the record's file name.
                                if (GridSearch.IsSelectedInlt)
                                {
                                    LoadDsSourceLT(stt_rec);
                                    UpdateEmptyVonToDataPrint();
                                    GridSearch.V_XuatPdf_LT(strFilePath, strFileName, hwnd);
                                }
                                else if (txtlien.Value != null)
                                {
                                    //So chung tu lap
                                    int iRow = FrmINSOCTPXE.iRow;
                                    int ii = 1;
                                    Boolean b = false; 

                                    // so_ct_goc is set per record here, not once for all rows as
                                    // in the batch print.
                                    dsSource.Tables[0].Rows[i]["so_ct_goc"] = txtctu0.Text;
                                    dsSource.Tables[0].AcceptChanges();

                                    int so_lien_first = Convert.ToInt16(Math.Ceiling(System.Convert.ToDouble(txtlien.Text) / System.Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                                    int so_lien_xML = 0;
                                    int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out so_lien_xML);
                                    ii = 1;
                                    dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                    dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                                    // ii is 1 here, so exactly one pass runs per record. ii1
                                    // counts exported records so so_lien[ii1 - 1] is the value
                                    // just added.
                                    if (ii == 1)
                                    {
                                        so_lien.Add(Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, stt_rec)));
                                        ii1++;
                                    }

                                    if (dsSource.Tables[0].Rows[i]["status"].ToString() != "3")
                                    {
                                        // Same copy-label rule as the batch print. With one pass,
                                        // the label is empty only when so_lien_c is below 1 and
                                        // so_lien_in_tu is at least 1.
                                        int so_lien_c = so_lien[ii1 - 1];
                                        int so_lien_in_tu = 0;
                                        int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien_in_tu);
                                        if (so_lien_c > so_lien_in_tu) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                        else
                                        {
                                            if (ii <= so_lien_c || ii > so_lien_in_tu) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                            else dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                                        }

                                        dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_first;
                                        Int32 sl_in = 0;
                                        int.TryParse(StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"].ToString().Trim(), out sl_in);
                                        // Unlike the batch print, this login check ignores nd51.
                                        // The first self-print record with sl_in above 0 asks once
                                        // per export.
                                        if (mau_tu_in == "1" && sl_in > 0 && !b)
                                        {
                                            FrmLogin lf = new FrmLogin();
                                            lf.ShowDialog();
                                            if (!lf.IsLogined) return;
                                            b = true;
                                        }
                                        InsertRowCT(nd51);

                                        // dsSource is re-assigned because an earlier LT iteration
                                        // may have replaced GridSearch.DSource.
                                        GridSearch.DSource = dsSource;
                                        UpdateEmptyVonToDataPrint();
                                        GridSearch.V_XuatPdf_LT(strFilePath, strFileName, hwnd);

                                        //Update sl_in
                                        if (mau_tu_in == "1" && ii == 1 && GridSearch.PrintSuccess)
                                        {
                                            // The count is stored per record and re-read into
                                            // DsTrans by the same row index.
                                            StartUpTrans.UpdateSl_in(stt_rec, drvRow["id"].ToString(), txtlien.Text);
                                            StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] = StartUpTrans.GetSl_in(stt_rec);
                                        }
                                    }

                                }
                                i++;
                            }
                            setPath = true;
                        }
                    }
                }
                #endregion
            }
            // setPath is true whenever a folder was chosen, even if every row was skipped.
            if (setPath)
            {
                if (ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) Process.Start(path);
            }
            this.Close();
        }

        /// <summary>
        /// Previews all records through the LT data built from GetSttList, after the same validity,
        /// unit and settings steps as the batch print.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            if (GridSearch.XGReport.ActiveRecord == null) return;

            if (!Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                so_dong_in = (Int32)txtso_dong.nValue;
                StartUpTrans.SetPhIn(this.DataContext as DataTable);

                LoadDsSourceLT(StartUp.GetSttList(StartUpTrans.DsTrans));
                UpdateEmptyVonToDataPrint();
                this.GridSearch.V_XemLT(StartUpTrans.Ma_ct);
            }
        }
        /// <summary>
        /// True when the active template's trimmed nhom_bc is "VcIn". Callers must ensure a data
        /// record is active, because the cast and DataItem are not null-checked.
        /// </summary>
        private bool IsPhieuht()
        {
            DataRecord dga = (DataRecord)GridSearch.XGReport.ActiveRecord;
            DataRowView drv_ret = dga.DataItem as DataRowView;
            String nhom_bc = drv_ret["nhom_bc"].ToString().Trim();
            return nhom_bc == "VcIn";
        }
        /// <summary>
        /// Replaces GridSearch.DSource with multi-record data for the stt_rec list. "VcIn"
        /// templates build it from DsTrans with GetDsSourceHTLT. Other templates build it from
        /// dsSource, copy so_ct_goc and stock columns, filter to the current record, pad with
        /// InsertSubRowLT, and apply the PhinInfo settings.
        /// </summary>
        private void LoadDsSourceLT(string sttlist)
        {
            if (IsPhieuht())
            {
                GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, sttlist);
                StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04", true);
            }
            else
            {
                GridSearch.DSource = StartUp.GetDsSourceLT(dsSource, sttlist);
                string table = "";
                // The header table of the built set is named "Table" when present, else "TablePH".
                // The same name is then looked up in dsSource.
                if (GridSearch.DSource.Tables.Contains("Table")) table = "Table";
                else table = "TablePH";
                // Reuses dsSource's header filter, which narrows to the current stt_rec, to pick
                // the table1 rows that get so_ct_goc.
                DataRow[] drs = GridSearch.DSource.Tables["table1"].Select(dsSource.Tables[table].DefaultView.RowFilter);
                foreach (DataRow dr in drs) dr["so_ct_goc"] = txtctu0.Value;
                UpdateTon13LT(GridSearch.DSource);
                GridSearch.DSource.Tables[table].DefaultView.RowFilter = dsSource.Tables[table].DefaultView.RowFilter;
                GridSearch.DSource.Tables[table].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
                // Pads the last table of the new set, which is the one GetDsSourceLT puts last, to
                // so_dong_in lines.
                GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1, so_dong_in);
                StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04", true);
            }
        }
        /// <summary>
        /// For each table1 row, finds the DsTrans detail with the same trimmed stt_rec and stt_rec0
        /// and copies ton13 and ton13_dvt_hai. Rows without a match keep their values, and only the
        /// first match is used. AcceptChanges then leaves the table with no pending changes.
        /// </summary>
        private void UpdateTon13LT(DataSet ds)
        {
            for (int i = 0; i < ds.Tables["table1"].Rows.Count; i++)
            {
                DataRow dr = StartUpTrans.DsTrans.Tables[1].Select("stt_rec = '" + ds.Tables["table1"].Rows[i]["stt_rec"].ToString().Trim() + "' and stt_rec0 = '" + ds.Tables["table1"].Rows[i]["stt_rec0"].ToString().Trim() + "'").FirstOrDefault();
                if (dr != null)
                {
                    ds.Tables["table1"].Rows[i]["ton13"] = dr["ton13"];
                    ds.Tables["table1"].Rows[i]["ton13_dvt_hai"] = dr["ton13_dvt_hai"];
                }
            }
            ds.Tables["table1"].AcceptChanges();
        }
        /// <summary>
        /// The only input check before each action is that the sign date parses. On failure a
        /// message shows and the action stops.
        /// </summary>
        private bool CheckValid()
        {
            if (!txtNgay_ky.IsValueValid)
            {
                ExMessageBox.Show(2024, "Ngày ký không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return false;
            }
            return true;
        }        
        /// <summary>
        /// Runs on whatever GridSearch.DSource holds just before each print, preview or export, so
        /// it must follow InsertRowCT or LoadDsSourceLT. In every table with these columns, it sets
        /// the amount columns to 0 on all rows except those with stt_rec0 "999". Columns starting
        /// with "t_" are zeroed on every row. Example: a detail with gia 5000 gets 0, a padding row
        /// keeps its empty gia, and a header's t_tien gets 0.
        /// </summary>
        private void UpdateEmptyVonToDataPrint()
        {
            DataSet dataSet = GridSearch.DSource;
            var variable = new[] { "gia", "gia_nt", "tien_nt", "tien", "t_tien_nt", "t_tien", "thue", "thue_nt", "t_thue", "t_thue_nt", "tt", "t_tt", "tt_nt", "t_tt_nt", "tien2", "tien_nt2", "t_tien2", "t_tien_nt2", "tien_sau_ck_nt", "tien_sau_ck", "t_tien_sau_ck", "t_tien_sau_ck_nt" };
            foreach (DataTable dt in dataSet.Tables)
            {
                DataRow[] drs = dt.Rows.Cast<DataRow>().ToArray();
                foreach (String var in variable)
                {
                    if (dt.Columns.Contains(var))
                    {
                        foreach (DataRow dr in drs)
                        {
                            if (!(dt.Columns.Contains("stt_rec0") && !(dr["stt_rec0"].ToString().Trim() != "999")) || var.StartsWith("t_"))
                                dr[var] = 0;
                        }
                    }
                }
            }
        }
        #endregion Event
    }
}
