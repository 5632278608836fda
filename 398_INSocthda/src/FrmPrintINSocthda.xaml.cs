/*
 * Previews, prints and exports sales invoice reports, either for the current voucher in
 * SmVoucherLib.StartUpTrans.DsTrans or for every voucher it holds one after another. Form_Loaded
 * prepares DsPrint, binds one print-info row to the form through DataContext and keeps a snapshot
 * in DsTmpPrint. Each button first checks the signing date and the unit, saves the print-info row
 * and reads the line count. It then reshapes the data with hddt, FixData and InsertRowCT, or with
 * their LT variants for continuous reports, zeroes the cost columns and hands GridSearch.DSource
 * to the report grid. Discount rows and recalculated totals are written into DsPrint for one
 * print, and ResetTableCt restores the snapshot afterwards, so the order is prepare, insert,
 * print, reset. Copy numbering and the BẢN SAO banner come from the report's so_lien, the
 * voucher's so_lien_hd and its print count sl_in.
 */
using System;
using FrmLogin = INCTPXE.FrmLogin;
using System.Windows;
using System.Data;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using DataRecord = Infragistics.Windows.DataPresenter.DataRecord;

namespace INSocthda
{
    /// <summary>
    /// Interaction logic for FrmPrint.xaml
    /// </summary>
    public partial class FrmPrintINSocthda : JalroTra.Form
    {
        /// <summary>
        /// Header and detail tables being printed, renamed TablePH and TableCT. The caller fills it
        /// before the window loads. ResetTableCt replaces it with a copy of the snapshot, and the
        /// continuous print and export paths replace it with a copy of the whole transaction set.
        /// </summary>
        public DataSet DsPrint = new DataSet();
        /// <summary>
        /// Copy of DsPrint taken at the end of Form_Loaded, after totals and the tien_add_cl
        /// columns exist. ResetTableCt copies it back so discount rows added for one print do not
        /// pile up across prints. It is null until the form has loaded, and ResetTableCt does
        /// nothing while it is null.
        /// </summary>
        private DataSet DsTmpPrint = null;
        /// <summary>
        /// Holds the constructor argument. It decides where the report group comes from and, in
        /// Form_Loaded, whether so02 (the copy count) follows the voucher's so_lien_hd.
        /// </summary>
        bool IsND51;
        /// <summary>
        /// Set while View is building a preview and cleared about two seconds later on the
        /// dispatcher, so a burst of double-clicks produces only one preview.
        /// </summary>
        bool viewing = false;
        /// <summary>
        /// Line count the reports pad the detail to. It starts from DmctInfo, is written into new
        /// print-info rows as so03, and is overwritten from txtso_dong by every print, view and
        /// export handler before the data is built.
        /// </summary>
        private int so_dong_in = 1;
        #region MauPXK
        private static string[] mauPXK = new string[] {
            "INSOCTHDA_PXK_DVTQD"
            ,"INSOCTHDA_QD48"
            ,"INSOCTHDA_QD15_TT133"
            ,"INSOCTHDA_TT133"
            ,"INSOCTHDA_QD15_TT200"
            ,"INSOCTHDA_TT200"
            ,"INSOCTHDA_PXK"
            ,"INSOCTHDA_GTGT_XKHO_EI001"
        };
        #endregion
        /// <summary>
        /// Reads configuration, picks the report group, wires the grid events and narrows the list
        /// of offered reports. It does not read DsPrint; the caller fills DsPrint before the window
        /// loads.
        /// </summary>
        public FrmPrintINSocthda(bool isND51)
        {
            InitializeComponent();
            // Convert.ToInt16 throws when the configured value is not numeric or lies outside the
            // Int16 range, for example 40000.
            so_dong_in = Convert.ToInt16(SmVoucherLib.StartUpTrans.DmctInfo["so_dong_in"]);

            IsND51 = isND51;
            #region M_MUTI_TAX_HDDT
            // Stored as a string in StartUp and compared with "1" throughout. "1" turns on
            // per-rate discount rows in InsertRowCT and per-line tax recalculation in FixData.
            StartUp.M_MUTI_TAX_HDDT = JalroTra.StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString();
            #endregion
            // With ND51 the report group is the voucher's ma_file. Otherwise it is the command's
            // rep_file.
            if (isND51)
                GridSearch.ReportGroupName = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString();
            else
                GridSearch.ReportGroupName = SmVoucherLib.StartUpTrans.CommandInfo["rep_file"].ToString();

            // A double-click on a report in the list runs the same path as the View button.
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            GridSearch.XGReport.RecordActivated += XGReport_RecordActivated;
            GridSearch.PrepairDesignDsSource += GridSearch_PrepairDesignDsSource;
            // When Loai_ngay_ky is "1", "2" or "3", Form_Loaded and UpdateToPhin_Inlt fill
            // ngay_ky_phieu themselves, so manual entry of the signing date is turned off for any
            // value other than "0".
            if (SmVoucherLib.StartUpTrans.Loai_ngay_ky != "0") txtNgay_ky.IsEnabled = false;
            string M_VIEW_LT = JalroTra.Sys.Option["M_VIEW_LT"].ToString().Trim();
            // With M_VIEW_LT "0" the continuous-view button is hidden. Its grid column is
            // collapsed to zero width, the window shrinks by the button width plus 12 units to
            // close the gap, and the button stops taking keyboard focus.
            if (M_VIEW_LT.Equals("0"))
            {
                this.Width = this.Width - BtnXemLT.Width - 12;
                Grid g = (Grid)BtnXemLT.Parent;
                int col = Grid.GetColumn(BtnXemLT);
                g.ColumnDefinitions[col].Width = new GridLength(0);
                BtnXemLT.IsTabStop = false;
            }
            // The export caption comes from the system variable M_EXPORT_SIGN, using GetSysVar for
            // language "V" and GetSysVar2 for any other language.
            if (JalroTra.StartupBase.M_LAN.Equals("V"))
                btnExport.Content = JalroTra.StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                btnExport.Content = JalroTra.StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            #region Sắp xếp báo cáo theo tham số
            // Unless multiple tax rates are enabled, the multi-rate template INSOCTHDA_Nihieuts
            // stays out of the list. The clause is joined with AND when a filter already exists,
            // so earlier filtering is kept.
            if (StartUp.M_MUTI_TAX_HDDT != "1")
            {
                if (GridSearch.DefaultFilter == "")
                    GridSearch.DefaultFilter = " report <> 'INSOCTHDA_Nhieuts'";
                else
                    GridSearch.DefaultFilter += " AND report <> 'INSOCTHDA_Nhieuts'";
            }

            #region mauPXK
            var ma_gd_hd = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd_hd"].ToString().Trim();
            // For transaction kinds "3", "4" and "5" the listed warehouse-slip templates are
            // hidden. The clause is joined with AND onto any filter the earlier step set.
            if (ma_gd_hd == "3" || ma_gd_hd == "4" || ma_gd_hd == "5")
            {
                if (GridSearch.DefaultFilter == "")
                    GridSearch.DefaultFilter = " report NOT IN ('INSOCTHDA_PXK_DVTQD', 'INSOCTHDA_QD48', 'INSOCTHDA_QD15_TT133', 'INSOCTHDA_TT133', 'INSOCTHDA_QD15_TT200', 'INSOCTHDA_TT200', 'INSOCTHDA_PXK', 'INSOCTHDA_GTGT_XKho_EI001')";
                else 
                    GridSearch.DefaultFilter += " AND report NOT IN ('INSOCTHDA_PXK_DVTQD', 'INSOCTHDA_QD48', 'INSOCTHDA_QD15_TT133', 'INSOCTHDA_TT133', 'INSOCTHDA_QD15_TT200', 'INSOCTHDA_TT200', 'INSOCTHDA_PXK', 'INSOCTHDA_GTGT_XKho_EI001')";
            }
            #endregion
              

            #endregion
        }

        /// <summary>
        /// Makes the design-time data source carry every table and column the templates may bind
        /// to, so designing a continuous-print or accounting-slip template finds its fields.
        /// Columns and tables are only added when missing, so running it again leaves the schema as
        /// it was after the first run.
        /// </summary>
        private void GridSearch_PrepairDesignDsSource(object sender, EventArgs e)
        {
            // nếu chạy in liên thì cần có bảng table1
            DataSet ds = StartUp.GetDsSourceLT(SmVoucherLib.StartUpTrans.DsTrans.Clone(), "NONE");
            // When table1 is absent, its whole schema is added.
            if (!GridSearch.DSource.Tables.Contains("table1"))
                GridSearch.DSource.Tables.Add(ds.Tables["table1"].Clone());
            else
            {
                // When table1 already exists, columns are matched by name and only the missing
                // ones are added, with the source column's data type.
                foreach (DataColumn column in ds.Tables["table1"].Columns)
                {
                    if (!GridSearch.DSource.Tables["table1"].Columns.Contains(column.ColumnName))
                        GridSearch.DSource.Tables["table1"].Columns.Add(column.ColumnName, column.DataType);
                }

            }
            // nếu chạy phiếu hạch toán thì cần có bảng Table
            if (!GridSearch.DSource.Tables.Contains("Table"))
            {
                ds = StartUp.GetPhieuht("NONE");
                GridSearch.DSource.Tables.Add(ds.Tables["Table"].Clone());
            }

            // The four signing fields are added to table1, to the first table and to Table,
            // because a template may read them from any of these. ngay_ky_phieu is typed DateTime;
            // the other three use the default string type.
            if (!GridSearch.DSource.Tables["table1"].Columns.Contains("ngay_ky_phieu"))
                GridSearch.DSource.Tables["table1"].Columns.Add("ngay_ky_phieu", typeof(DateTime));
            if (!GridSearch.DSource.Tables["table1"].Columns.Contains("nguoi_lap_phieu"))
                GridSearch.DSource.Tables["table1"].Columns.Add("nguoi_lap_phieu");
            if (!GridSearch.DSource.Tables["table1"].Columns.Contains("nguoi_mua_hang"))
                GridSearch.DSource.Tables["table1"].Columns.Add("nguoi_mua_hang");
            if (!GridSearch.DSource.Tables["table1"].Columns.Contains("ho_ten_thukho"))
                GridSearch.DSource.Tables["table1"].Columns.Add("ho_ten_thukho");

            if (!GridSearch.DSource.Tables[0].Columns.Contains("ngay_ky_phieu"))
                GridSearch.DSource.Tables[0].Columns.Add("ngay_ky_phieu", typeof(DateTime));
            if (!GridSearch.DSource.Tables[0].Columns.Contains("nguoi_lap_phieu"))
                GridSearch.DSource.Tables[0].Columns.Add("nguoi_lap_phieu");
            if (!GridSearch.DSource.Tables[0].Columns.Contains("nguoi_mua_hang"))
                GridSearch.DSource.Tables[0].Columns.Add("nguoi_mua_hang");
            if (!GridSearch.DSource.Tables[0].Columns.Contains("ho_ten_thukho"))
                GridSearch.DSource.Tables[0].Columns.Add("ho_ten_thukho");

            if (!GridSearch.DSource.Tables["Table"].Columns.Contains("ngay_ky_phieu"))
                GridSearch.DSource.Tables["Table"].Columns.Add("ngay_ky_phieu", typeof(DateTime));
            if (!GridSearch.DSource.Tables["Table"].Columns.Contains("nguoi_lap_phieu"))
                GridSearch.DSource.Tables["Table"].Columns.Add("nguoi_lap_phieu");
            if (!GridSearch.DSource.Tables["Table"].Columns.Contains("nguoi_mua_hang"))
                GridSearch.DSource.Tables["Table"].Columns.Add("nguoi_mua_hang");
            if (!GridSearch.DSource.Tables["Table"].Columns.Contains("ho_ten_thukho"))
                GridSearch.DSource.Tables["Table"].Columns.Add("ho_ten_thukho");
        }

        /// <summary>
        /// Prepares DsPrint for the first print. It computes taxes, binds DsPrint to the grid and
        /// makes sure the voucher has one print-info row with a signing date and a copy count. It
        /// then takes the snapshot used by ResetTableCt. The order matters: AddTienCL runs before
        /// the snapshot, so the snapshot already holds the added columns.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The payment-method label and text box start hidden. View still writes txtHt_tt.Text
            // from FrmINSocthda.hinhthuc_tt.
            tblHt_tt.Visibility = System.Windows.Visibility.Collapsed;
            txtHt_tt.Visibility = System.Windows.Visibility.Collapsed;
            ApTienLoai90(DsPrint);
            // Taxes are computed on the header and detail tables before binding, so the first
            // preview shows the same totals that print.
            FrmINSocthda.CalTax(DsPrint.Tables[0], DsPrint.Tables[1]);
            GridSearch.DSource = DsPrint;
            // With M_IN_TIEN_HANG "1", the first visible header row shows its goods total after
            // discount (t_tien_sau_ck) in t_tien2.
            if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                DsPrint.Tables["TablePH"].DefaultView[0]["t_tien2"] = DsPrint.Tables["TablePH"].DefaultView[0]["t_tien_sau_ck"];
            // Print-info table for this voucher. When it is empty, a default row is built from the
            // voucher so the form always has a row to bind.
            DataTable tPhin = SmVoucherLib.StartUpTrans.GetPhIn();
            DataRow newrow = null;
            if (tPhin.Rows.Count == 0)
            {
                newrow = tPhin.NewRow();
                // UpdateDefaultPhIn fills the remaining columns before the voucher-specific values
                // below overwrite the ones named here.
                SmVoucherLib.StartUpTrans.UpdateDefaultPhIn(newrow);
                newrow["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                newrow["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                // so01 starts at 0, so02 takes the voucher's copy count so_lien_hd, so03 the line
                // count, and gc02 the buyer name ong_ba.
                newrow["so01"] = 0;
                newrow["so02"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"];
                newrow["so03"] = so_dong_in;
                newrow["gc02"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"].ToString();
                string ma_kho = "";
                // gc03 gets the storekeeper of the first detail line's warehouse. With no detail
                // lines, GetThu_kho receives an empty warehouse code.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0) ma_kho = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString().Trim();
                newrow["gc03"] = SmVoucherLib.StartUpTrans.GetThu_kho(ma_kho);
                tPhin.Rows.Add(newrow);
            }
            // Whether it was just created or already existed, the first print-info row is the one
            // edited here and bound to the form.
            newrow = tPhin.Rows[0];
            // Signing date by Loai_ngay_ky: "1" the voucher's ngay_lct, "2" its ngay_ct, "3"
            // today's date. Any other value leaves the stored date unchanged.
            switch (SmVoucherLib.StartUpTrans.Loai_ngay_ky)
            {
                case "1":
                    newrow["ngay_ky_phieu"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_lct"];
                    break;
                case "2":
                    newrow["ngay_ky_phieu"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                    break;
                case "3":
                    newrow["ngay_ky_phieu"] = DateTime.Now.Date;
                    break;
            }
            #region báo cáo nd51
            // The copy count is always overwritten here. ND51 reports not opened from dmqs use the
            // voucher's so_lien_hd; every other case uses DmctInfo so_lien, the same rule
            // XGReport_RecordActivated applies to txtlien.
            if (IsND51 && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
                newrow["so02"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
            else
                newrow["so02"] = SmVoucherLib.StartUpTrans.DmctInfo["so_lien"];
            #endregion
            // Adds tien_add_cl and its header totals before the snapshot, so restored data keeps
            // them.
            AddTienCL(DsPrint);
            
            DsTmpPrint = DsPrint.Copy();
            // Makes sure every voucher in DsTrans has a print-info row in PhinInfo, which the
            // continuous paths copy from.
            UpdateToPhin_Inlt();
            // Binding the print-info table makes the form fields edit tPhin directly. The handlers
            // pass it back through SetPhIn.
            DataContext = tPhin;
        }

        /// <summary>
        /// Adds to PhinInfo one default print-info row for every header row of DsTrans that has a
        /// non-blank stt_rec and no row in PhinInfo yet. Each row is built by folding the column
        /// list over a fresh PhinInfo row, with each step filling one column from the voucher.
        /// Example: DsTrans holds vouchers A and B and PhinInfo holds A, so only a row for B is
        /// added.
        /// </summary>
        private void UpdateToPhin_Inlt()
        {
            #region Update phin
            string[] columns =
            {
                "stt_rec", "ma_ct", "so01", "so02", "so03", "gc02", "gc03", "ngay_ky_phieu", "nguoi_lap_phieu"
            };
            // The Any check compares trimmed stt_rec values, so a voucher is skipped whenever
            // PhinInfo already has a row for it. Calling this again adds nothing.
            DataRow[] rows =
                (from x in SmVoucherLib.StartUpTrans.DsTrans.Tables[0].AsEnumerable()
                where x["stt_rec"].ToString().Trim() != ""
                      && !SmVoucherLib.StartUpTrans.PhinInfo.Rows.Cast<DataRow>().Any(y =>
                          x["stt_rec"].ToString().Trim() == y["stt_rec"].ToString().Trim())
                select columns.Aggregate(SmVoucherLib.StartUpTrans.PhinInfo.NewRow(), (b, f) =>
                {
                    // Each case writes only column f, and the switch ignores any name not listed.
                    switch (f)
                    {
                        case "ma_ct":
                            b[f] = SmVoucherLib.StartUpTrans.Ma_ct;
                            break;
                        case "stt_rec":
                            b[f] = x[f];
                            break;
                        // Same date rule as Form_Loaded. Any other Loai_ngay_ky leaves
                        // ngay_ky_phieu unset.
                        case "ngay_ky_phieu":
                            switch (SmVoucherLib.StartUpTrans.Loai_ngay_ky)
                            {
                                case "1":
                                    b[f] = x["ngay_lct"];
                                    break;
                                case "2":
                                    b[f] = x["ngay_ct"];
                                    break;
                                case "3":
                                    b[f] = DateTime.Now.Date;
                                    break;
                            }
                            break;
                        case "so01":
                            b[f] = 0;
                            break;
                        // Copy count taken from the voucher's own so_lien_hd, the same as the so02
                        // default in Form_Loaded.
                        case "so02":
                            b[f] = x["so_lien_hd"];
                            break;
                        case "so03":
                            b[f] = so_dong_in;
                            break;
                        case "gc02":
                            b[f] = x["ong_ba"].ToString();
                            break;
                        // Storekeeper from the first detail line of the same voucher. When the
                        // detail table has no ma_kho_i column, gc03 stays unset. When the voucher
                        // has no lines, GetThu_kho receives an empty code.
                        case "gc03":
                            string thukho = "";
                            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Columns.Contains("ma_kho_i"))
                            {
                                EnumerableRowCollection<DataRow> rws = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(z =>
                                    x["stt_rec"].ToString().Trim() == z["stt_rec"].ToString().Trim());
                                if (rws.Count() > 0) thukho = rws.FirstOrDefault()["ma_kho_i"].ToString().Trim();
                                b[f] = SmVoucherLib.StartUpTrans.GetThu_kho(thukho);
                            }
                            break;
                        // nguoi_lap_phieu is filled from the user's Comment only when the current
                        // user is flagged La_nguoi_lap_phieu. Otherwise it stays empty.
                        case "nguoi_lap_phieu":
                            if (JalroTra.Sys.User.La_nguoi_lap_phieu) b["nguoi_lap_phieu"] = JalroTra.Sys.User.Comment;
                            break;
                    }

                    return b;
                }
            )).ToArray();
            // Merge runs with preserveChanges false and MissingSchemaAction.Ignore. Columns
            // PhinInfo does not have are dropped instead of added, and only vouchers missing from
            // PhinInfo reach this point.
            if (rows.Count() > 0)
                SmVoucherLib.StartUpTrans.PhinInfo.Merge(rows.CopyToDataTable(), false, MissingSchemaAction.Ignore);
            #endregion
        }

        public void ApTienLoai90(DataSet ds)
        {

        }

        public void CapnhatLoai90(DataSet ds)
        {

        }

        /// <summary>
        /// Recomputes header totals of each voucher in ds for electronic-invoice printing. It runs
        /// only when the active report is not flagged is_hddt, M_SD_HDDT is "1" and the first
        /// visible header row does not have sd_hddt_yn "0". Goods, tax and total come from
        /// different columns depending on M_IN_TIEN_HANG, M_TEMP_SUM_KM and M_MUTI_TAX_HDDT, in
        /// both foreign (_nt) and local currency. The data set must have a TablePH table, and the
        /// grid must have an active data record.
        /// </summary>
        public void FixData(DataSet ds)
        {
            // The active record is the selected report definition. Its is_hddt column decides
            // whether this recalculation applies.
            DataRowView d = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            var tb = ds.Tables["TablePH"];
            string sttrec = "";
            if (!d["is_hddt"].ToString().Equals("1") && StartUp.M_SD_HDDT.Equals("1")
                                                     && !tb.DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
            {
                // Each header row is handled by its own trimmed stt_rec, so one data set can hold
                // several vouchers.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    sttrec = row["stt_rec"].ToString().Trim();
                    decimal t_thue_nt = 0, t_thue = 0, t_tien_nt2 = 0, t_tien2 = 0, t_tt_nt = 0, t_tt = 0;

                    // With M_IN_TIEN_HANG "1" the goods amount is shown after discount. With
                    // M_TEMP_SUM_KM "1" it includes promotional lines (t_th_sau_ck_kem_km);
                    // otherwise it is t_tien_sau_ck.
                    if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                    {
                        if (StartUp.M_TEMP_SUM_KM == "1")
                        {
                            t_tien_nt2 = ParseDecimal(row["t_th_sau_ck_kem_km_nt"], 0);
                            t_tien2 = ParseDecimal(row["t_th_sau_ck_kem_km"], 0);
                        }
                        else
                        {
                            t_tien_nt2 = ParseDecimal(row["t_tien_sau_ck_nt"], 0);
                            t_tien2 = ParseDecimal(row["t_tien_sau_ck"], 0);
                        }
                    }
                    else
                    {
                        // Otherwise the goods amount is before discount. With promotional totals
                        // the discount is added back; example: t_th_sau_ck_kem_km 900 and t_ck 100
                        // give t_tien2 1000.
                        if (StartUp.M_TEMP_SUM_KM == "1")
                        {
                            t_tien_nt2 = ParseDecimal(row["t_th_sau_ck_kem_km_nt"], 0) + ParseDecimal(row["t_ck_nt"], 0);
                            t_tien2 = ParseDecimal(row["t_th_sau_ck_kem_km"], 0) + ParseDecimal(row["t_ck"], 0);
                        }
                        else
                        {
                            // Without promotional totals the goods amount is the sum of the
                            // voucher's detail lines with km_ck "0", skipping deleted and detached
                            // rows.
                            t_tien_nt2 = SumFunction(ds.Tables[1], "tien_nt2", 0, sttrec);
                            t_tien2 = SumFunction(ds.Tables[1], "tien2", 0, sttrec);
                        }
                    }

                    row["t_tien_nt2"] = t_tien_nt2;
                    row["t_tien2"] = t_tien2;

                    // Tax and total. With M_TEMP_SUM_KM "1" and multiple rates, tax is summed over
                    // detail lines whose km_ck is "0", "3" or "4". Without multiple rates the
                    // stored promotional totals are taken. Without M_TEMP_SUM_KM the stored t_thue
                    // and t_tt are kept.
                    if (StartUp.M_TEMP_SUM_KM == "1")
                    {
                        if (StartUp.M_MUTI_TAX_HDDT == "1")
                        {
                            t_thue_nt = ds.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == sttrec && (b.Field<string>("km_ck") == "0" || b.Field<string>("km_ck") == "3" || b.Field<string>("km_ck") == "4")).Sum(x => x.Field<decimal>("thue_nt"));
                            t_thue = ds.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == sttrec && (b.Field<string>("km_ck") == "0" || b.Field<string>("km_ck") == "3" || b.Field<string>("km_ck") == "4")).Sum(x => x.Field<decimal>("thue"));
                            if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                            {
                                t_tt_nt = t_tien_nt2 + t_thue_nt;
                                t_tt = t_tien2 + t_thue;
                            }
                            else
                            {
                                // When goods were taken before discount, the discount is taken off
                                // the total. Example: t_tien2 1000, t_thue 90 and t_ck 100 give
                                // t_tt 990.
                                t_tt_nt = t_tien_nt2 + t_thue_nt - ParseDecimal(row["t_ck_nt"], 0);
                                t_tt = t_tien2 + t_thue - ParseDecimal(row["t_ck"], 0);
                            }
                        }
                        else
                        {
                            t_thue_nt = ParseDecimal(row["t_thue_kem_km_nt"], 0);
                            t_thue = ParseDecimal(row["t_thue_kem_km"], 0);
                            t_tt_nt = ParseDecimal(row["t_tt_kem_km_nt"], 0);
                            t_tt = ParseDecimal(row["t_tt_kem_km"], 0);
                        }
                    }
                    else
                    {
                        t_thue_nt = ParseDecimal(row["t_thue_nt"], 0);
                        t_thue = ParseDecimal(row["t_thue"], 0);
                        t_tt_nt = ParseDecimal(row["t_tt_nt"], 0);
                        t_tt = ParseDecimal(row["t_tt"], 0);
                    }
                    row["t_thue_nt"] = t_thue_nt;
                    row["t_thue"] = t_thue;
                    row["t_tt_nt"] = t_tt_nt;
                    row["t_tt"] = t_tt;
                    // For a voucher in the base currency M_MA_NT0, local tax and total are set
                    // equal to the foreign-currency values, so both columns print the same
                    // figures.
                    if (row["ma_nt"].ToString().Trim() == JalroTra.Sys.Option.M_MA_NT0)
                    {
                        row["t_thue"] = t_thue_nt;
                        row["t_tt"] = t_tt_nt;
                    }

                    // With multiple rates and M_THEM_CK_HDDT "2", the tax of each detail line is
                    // recomputed from its amount and rate, unless the voucher's sua_thue marks
                    // taxes as manually edited.
                    if (StartUp.M_MUTI_TAX_HDDT == "1" && (JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim()) == "2")
                    {
                        DataRow[] newrows = ds.Tables[1].Select("stt_rec = '" + sttrec + "'");
                        
                        // ParseInt turns a missing or non-numeric sua_thue into 0, which counts as
                        // not edited and lets the recomputation run.
                        int sua_thue = ParseInt(row["sua_thue"], 0);
                        for (int i = 0; i < newrows.Length; i++)
                        {
                            decimal suat = JalroTra.Sys.Data.ToDec(newrows[i]["thue_suati"]);
                            decimal ck_nt = JalroTra.Sys.Data.ToDec(newrows[i]["tien_nt2"]);
                            decimal ck = JalroTra.Sys.Data.ToDec(newrows[i]["tien2"]);
                            decimal ck_thue_nt = 0;
                            decimal ck_thue = 0;

                            if (sua_thue == 0)
                            {
                                // Example: tien_nt2 200 at thue_suati 10 gives 20, rounded to
                                // M_ROUND_NT places for foreign currency and M_ROUND places for
                                // local currency.
                                ck_thue_nt = LorlaNor.SysFunc.Round(ck_nt * suat / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                ck_thue = LorlaNor.SysFunc.Round(ck * suat / 100, SmVoucherLib.StartUpTrans.M_ROUND);

                                // In the base currency the local tax takes the foreign-rounded
                                // value, so both tax columns match.
                                if (row["ma_nt"].ToString().Trim().Equals(JalroTra.Sys.Option.M_MA_NT0.Trim()))
                                    ck_thue = ck_thue_nt;

                                newrows[i]["thue_nt"] = ck_thue_nt;
                                newrows[i]["thue"] = ck_thue;
                            }

                        }
                    }
                }
                // AcceptChanges marks all edited rows unchanged, so the recalculated figures count
                // as the current values from here on.
                ds.AcceptChanges();
            }
            CapnhatLoai90(ds);

        }
        /// <summary>
        /// Continuous-print counterpart of FixData. It works on one flat table whose rows each
        /// carry both header and line fields, such as table1. Totals are computed on the first row
        /// of each voucher and copied to every following row with the same stt_rec, so the rows of
        /// one voucher must be next to each other. Rows with sd_hddt_yn "0" are skipped, and no
        /// totals are written to them.
        /// </summary>
        public void FixDataLT(DataSet ds, string table_name)
        {
            DataRowView d = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            // Checks the same report and option conditions as FixData, but sd_hddt_yn is tested
            // per row instead of on a header row.
            if (!d["is_hddt"].ToString().Equals("1") && StartUp.M_SD_HDDT.Equals("1"))
            {
                // Holds the stt_rec whose totals are currently held. It starts with a value that
                // does not match any trimmed stt_rec, so the first row always triggers a
                // computation.
                string d1 = "@@";
                decimal t_thue_nt = 0, t_thue = 0, t_tien_nt2 = 0, t_tien2 = 0, t_tt_nt = 0, t_tt = 0;

                foreach (DataRow row in ds.Tables[table_name].Rows)
                {
                    if (row["sd_hddt_yn"].ToString().Trim().Equals("0")) continue;
                    string sttrec = row["stt_rec"].ToString().Trim();
                    // A new voucher starts here. The goods, tax and total rules are the same as in
                    // FixData, applied to this row's header columns and to the lines of the same
                    // table.
                    if (d1 != sttrec)
                    {
                        if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                        {
                            if (StartUp.M_TEMP_SUM_KM == "1")
                            {
                                t_tien_nt2 = ParseDecimal(row["t_th_sau_ck_kem_km_nt"], 0);
                                t_tien2 = ParseDecimal(row["t_th_sau_ck_kem_km"], 0);
                            }
                            else
                            {
                                t_tien_nt2 = ParseDecimal(row["t_tien_sau_ck_nt"], 0);
                                t_tien2 = ParseDecimal(row["t_tien_sau_ck"], 0);
                            }
                        }
                        else
                        {
                            if (StartUp.M_TEMP_SUM_KM == "1")
                            {
                                t_tien_nt2 = ParseDecimal(row["t_th_sau_ck_kem_km_nt"], 0) + ParseDecimal(row["t_ck_nt"], 0);
                                t_tien2 = ParseDecimal(row["t_th_sau_ck_kem_km"], 0) + ParseDecimal(row["t_ck"], 0);
                            }
                            else
                            {
                                // With no promotional totals, the goods amount is the sum of this
                                // table's km_ck "0" rows for the voucher, since the lines live in
                                // the same table.
                                t_tien_nt2 = SumFunction(ds.Tables[table_name], "tien_nt2", 0, sttrec);
                                t_tien2 = SumFunction(ds.Tables[table_name], "tien2", 0, sttrec);
                            }
                        }

                        if (StartUp.M_TEMP_SUM_KM == "1")
                        {
                            if (StartUp.M_MUTI_TAX_HDDT == "1")
                            {
                                t_thue_nt = ds.Tables[table_name].AsEnumerable().Where(b => b.Field<string>("stt_rec") == sttrec && (b.Field<string>("km_ck") == "0" || b.Field<string>("km_ck") == "3" || b.Field<string>("km_ck") == "4")).Sum(x => x.Field<decimal>("thue_nt"));
                                t_thue = ds.Tables[table_name].AsEnumerable().Where(b => b.Field<string>("stt_rec") == sttrec && (b.Field<string>("km_ck") == "0" || b.Field<string>("km_ck") == "3" || b.Field<string>("km_ck") == "4")).Sum(x => x.Field<decimal>("thue"));
                                if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                                {
                                    t_tt_nt = t_tien_nt2 + t_thue_nt;
                                    t_tt = t_tien2 + t_thue;
                                }
                                else
                                {
                                    t_tt_nt = t_tien_nt2 + t_thue_nt - ParseDecimal(row["t_ck_nt"], 0);
                                    t_tt = t_tien2 + t_thue - ParseDecimal(row["t_ck"], 0);
                                }
                            }
                            else
                            {
                                t_thue_nt = ParseDecimal(row["t_thue_kem_km_nt"], 0);
                                t_thue = ParseDecimal(row["t_thue_kem_km"], 0);
                                t_tt_nt = ParseDecimal(row["t_tt_kem_km_nt"], 0);
                                t_tt = ParseDecimal(row["t_tt_kem_km"], 0);
                            }
                        }
                        else
                        {
                            t_thue_nt = ParseDecimal(row["t_thue_nt"], 0);
                            t_thue = ParseDecimal(row["t_thue"], 0);
                            t_tt_nt = ParseDecimal(row["t_tt_nt"], 0);
                            t_tt = ParseDecimal(row["t_tt"], 0);
                        }
                        // Later rows of the same voucher reuse the totals computed above.
                        d1 = sttrec;
                    }
                    // Every row of the voucher receives the same header totals, because each row
                    // is printed with its own copy of the header fields.
                    row["t_tien_nt2"] = t_tien_nt2;
                    row["t_tien2"] = t_tien2;

                    row["t_thue_nt"] = t_thue_nt;
                    row["t_thue"] = t_thue;
                    row["t_tt_nt"] = t_tt_nt;
                    row["t_tt"] = t_tt;

                    // Per-row tax recalculation for multiple rates with M_THEM_CK_HDDT "2",
                    // skipped when sua_thue is non-zero. Example: tien2 300 at thue_suati 5 gives
                    // thue 15.
                    if (StartUp.M_MUTI_TAX_HDDT == "1" && JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim() == "2")
                    {
                        decimal suat = JalroTra.Sys.Data.ToDec(row["thue_suati"]);
                        if (ParseInt(row["sua_thue"], 0) == 0)
                        {
                            row["thue_nt"] = LorlaNor.SysFunc.Round(JalroTra.Sys.Data.ToDec(row["tien_nt2"]) * suat / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                            row["thue"] = LorlaNor.SysFunc.Round(JalroTra.Sys.Data.ToDec(row["tien2"]) * suat / 100, SmVoucherLib.StartUpTrans.M_ROUND);

                        }
                    }
                }
                // Commits the recalculated values in the whole data set.
                ds.AcceptChanges();
            }
        }

        /// <summary>
        /// Sums one nullable decimal column over live rows of the given voucher whose km_ck equals
        /// km as text, for example km 0 matches "0". Null cells are skipped, so a voucher with no
        /// matching lines sums to 0. stt_rec and km_ck are compared without trimming.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname, int km, string stt_rec)
        {
            decimal sum = 0;
            var result = datatable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).Where(b => b.Field<string>("stt_rec") == stt_rec && b.Field<string>("km_ck") == km.ToString()).Sum(x => x.Field<decimal?>(columnname));
            if (result.HasValue)
                sum = JalroTra.Sys.Data.ToDec(result);
            return sum;
        }

        /// <summary>
        /// Parses the text of obj, or the default's text when obj is null. On text that does not
        /// parse, int.TryParse leaves 0 in the result.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int i = defaultvalue; int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out i); return i;
        }

        /// <summary>
        /// True when the selected report belongs to group VcIn. Such reports print from
        /// StartUp.GetPhieuht data instead of DsPrint. The grid must have an active data record
        /// when this is called.
        /// </summary>
        private bool IsPhieuht()
        {
            DataRecord record = (DataRecord)this.GridSearch.XGReport.ActiveRecord;
            DataRowView d = record.DataItem as DataRowView;
            string nhom_bc = d["nhom_bc"].ToString().Trim();
            return nhom_bc == "VcIn";
        }

        /// <summary>
        /// Updates the form when the user selects a report. It enables the continuous-view button
        /// for reports with is_rptlt 1 and sets the copies box.
        /// </summary>
        private void XGReport_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // Group-by and other non-data records carry no report row, so they are ignored.
            if (this.GridSearch.XGReport.ActiveRecord == null || this.GridSearch.XGReport.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;
            DataRecord record = (DataRecord)this.GridSearch.XGReport.ActiveRecord;
            DataRowView d = record.DataItem as DataRowView;
            BtnXemLT.IsEnabled = JalroTra.Sys.Data.ToInt(d["is_rptlt"]) == 1;
            DataRowView drv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;

            string nd51 = drv["nd51"].ToString();
            // For ND51 reports not opened from dmqs, the copy count is fixed to the voucher's
            // so_lien_hd and cannot be edited. Otherwise it defaults to DmctInfo so_lien and can
            // be changed.
            if (nd51 == "1" && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
            {
                txtlien.IsReadOnly = true;
                txtlien.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
            }
            else
            {
                txtlien.IsReadOnly = false;
                txtlien.Text = SmVoucherLib.StartUpTrans.DmctInfo["so_lien"].ToString().Trim();
            }
        }

        /// <summary>
        /// Double-click preview. Passing nulls works because btnxem_Click does not read its
        /// arguments.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnxem_Click(null, null);
        }


        /// <summary>
        /// How the discount row is named. Read once from the M_TEN_CK option and cached in _ten_ck.
        /// An empty option becomes "1", which makes the discount rows use the header's gc_thue text
        /// when that text is not blank.
        /// </summary>
        private string M_TEN_CK
        {
            get
            {
                if (!string.IsNullOrEmpty(_ten_ck))
                    return _ten_ck;
                _ten_ck = JalroTra.Sys.Option["M_TEN_CK"].ToString();
                // The fallback also keeps the cache non-empty, so the option is read at most once
                // per form.
                if (string.IsNullOrEmpty(_ten_ck)) _ten_ck = "1";
                return _ten_ck;
            }
        }

        /// <summary>
        /// Cache for M_TEN_CK. Empty means not read yet.
        /// </summary>
        private string _ten_ck = "";
        /// <summary>
        /// Appends discount rows (tag 1, stt_rec0 -1) to DsPrint's TableCT for the voucher in the
        /// first visible header row, numbers the visible lines and pads the detail for the report.
        /// It returns at once when a tag 1 row is already present, so calling it on every pass of a
        /// print loop adds the rows only once. On that early return, numbering, sorting and padding
        /// are skipped too. The nd51 argument is not read.
        /// </summary>
        private void InsertRowCT(string nd51)
        {
            // Under QD635 the xu_ly column must exist before discount rows set it and before the
            // row filter below uses it.
            UpdatePrintSource(DsPrint);

            // Looks for an existing discount row among the rows visible through the current
            // filter.
            var ds = DsPrint.Tables["TableCT"].DefaultView.ToTable().Select("tag = 1");
            if (ds.Count() > 0) return;
            string stt_rec = DsPrint.Tables["TablePH"].DefaultView[0]["stt_rec"].ToString();
            // A null header discount is stored as 0, so the Convert.ToDecimal calls below do not
            // fail on DBNull.
            if (DsPrint.Tables["TablePH"].DefaultView[0]["t_ck"] == DBNull.Value)
                DsPrint.Tables["TablePH"].DefaultView[0]["t_ck"] = 0;
            if (DsPrint.Tables["TablePH"].DefaultView[0]["t_ck_nt"] == DBNull.Value)
                DsPrint.Tables["TablePH"].DefaultView[0]["t_ck_nt"] = 0;
            var t_ck = Convert.ToDecimal(DsPrint.Tables["TablePH"].DefaultView[0]["t_ck"]);
            var t_ck_nt = Convert.ToDecimal(DsPrint.Tables["TablePH"].DefaultView[0]["t_ck_nt"]);

            // With promotional totals, the discount including promotions replaces t_ck when that
            // column exists. Text that does not parse turns the discount into 0.
            if (StartUp.M_TEMP_SUM_KM == "1" && DsPrint.Tables["TablePH"].Columns.Contains("t_ck_kem_km"))
                decimal.TryParse(DsPrint.Tables["TablePH"].DefaultView[0]["t_ck_kem_km"].ToString().Trim(), out t_ck);
            if (StartUp.M_TEMP_SUM_KM == "1" && DsPrint.Tables["TablePH"].Columns.Contains("t_ck_kem_km_nt"))
                decimal.TryParse(DsPrint.Tables["TablePH"].DefaultView[0]["t_ck_kem_km_nt"].ToString().Trim(), out t_ck_nt);
            string M_THEM_CK_HDDT = JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim();
            // Single-row mode, taken when M_THEM_CK_HDDT is "1", or "2" with a single tax rate.
            // One discount row carries the whole header discount, and nothing is added when both
            // discounts are zero.
            if (M_THEM_CK_HDDT == "1" || (StartUp.M_MUTI_TAX_HDDT == "0" && M_THEM_CK_HDDT == "2"))
            {
                if (t_ck != 0 || t_ck_nt != 0)
                {
                    DataRow row1 = DsPrint.Tables["TableCT"].NewRow();
                    row1["stt_rec"] = stt_rec;
                    row1["stt_rec0"] = -1;
                    // The row is named after the header's gc_thue when M_TEN_CK is "1" and gc_thue
                    // is not blank. Otherwise it uses the fixed text Chiết khấu.
                    if (M_TEN_CK == "1" && DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                        row1["ten_vt"] = DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                    else
                        row1["ten_vt"] = "Chiết khấu";

                    row1["ten_vt2"] = "Discount";
                    row1["tien2"] = t_ck;
                    row1["tien_nt2"] = t_ck_nt;
                    // With a single rate and option "2", the discount row also carries the header
                    // tax code and a tax of its own. Example: t_ck 100 at thue_suat 10 gives thue
                    // 10, rounded to M_ROUND.
                    if (StartUp.M_MUTI_TAX_HDDT == "0" && M_THEM_CK_HDDT == "2")
                    {
                        row1["ma_thue_i"] = DsPrint.Tables["TablePH"].DefaultView[0]["ma_thue"].ToString().Trim();
                        row1["thue_suati"] = DsPrint.Tables["TablePH"].DefaultView[0]["thue_suat"].ToString().Trim();
                        decimal suat = Convert.ToDecimal(DsPrint.Tables["TablePH"].DefaultView[0]["thue_suat"].ToString().Trim());
                        row1["thue"] = LorlaNor.SysFunc.Round(t_ck * suat / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt * suat / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                    }
                    row1["tag"] = 1;
                    // Under QD635 the row's xu_ly is "3" with a tax and "4" without one. The row
                    // filter added at the end keeps exactly these rows as discounts.
                    if (StartUp.M_SD_QD635.Equals("1"))
                    {
                        if (StartUp.M_MUTI_TAX_HDDT == "0" && M_THEM_CK_HDDT == "2") row1["xu_ly"] = "3";
                        else row1["xu_ly"] = "4";
                    }
                    DsPrint.Tables["TableCT"].Rows.Add(row1);
                }
            }
            else if (StartUp.M_MUTI_TAX_HDDT == "1" && M_THEM_CK_HDDT == "2")
            {
                // Multi-rate mode with option "2": one discount row per tax group of the voucher's
                // lines, namely rate 0 other than KT and TH, then 5, 8, 10, KT and TH. Each row
                // carries the group's summed ck and ck_nt. The groups below are only used to check
                // that they have lines.
                var dsthue0 = DsPrint.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 0
                                && x["ma_thue_i"].ToString().Trim() != "KT" && x["ma_thue_i"].ToString().Trim() != "TH"
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthue5 = DsPrint.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 5
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthue8 = DsPrint.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 8
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthue10 = DsPrint.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 10
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                //hàng ẩn
                var dsknThue = DsPrint.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 0
                                && x["ma_thue_i"].ToString().Trim() == "KT" && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthueTH = DsPrint.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 0
                                && x["ma_thue_i"].ToString().Trim() == "TH" && x["stt_rec"].ToString().Trim() == stt_rec);
                //thuế suất
                if (dsthue0.Count() > 0)
                {
                    // Compute sums ck over the same rate-0 group the check above used, excluding
                    // both KT and TH.
                    decimal ck_thue0 = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i <> 'KT' and ma_thue_i <> 'TH' and stt_rec = '" + stt_rec + "'"));
                    decimal ck_thue0_nt = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i <> 'KT' and ma_thue_i <> 'TH' and stt_rec = '" + stt_rec + "'"));
                    // A group whose lines carry no discount gets no row.
                    if (ck_thue0 != 0 || ck_thue0_nt != 0)
                    {

                        DataRow row1 = DsPrint.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue0;
                        row1["tien_nt2"] = ck_thue0_nt;
                        row1["thue_suati"] = 0;
                        // The rate-0 discount row is coded "00" with zero tax. Under QD635 every
                        // multi-rate discount row gets xu_ly "3".
                        row1["ma_thue_i"] = "00";
                        row1["thue"] = 0;
                        row1["thue_nt"] = 0;
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        DsPrint.Tables["TableCT"].Rows.Add(row1);
                    }
                }

                // Rate 5 group. The tax is 5 percent of the group discount; example: ck 200 gives
                // thue 10, rounded to M_ROUND, and the foreign value is rounded to M_ROUND_NT.
                if (dsthue5.Count() > 0)
                {
                    decimal ck_thue5 = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"));
                    decimal ck_thue5_nt = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"));
                    if (ck_thue5 != 0 || ck_thue5_nt != 0)
                    {
                        DataRow row1 = DsPrint.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;

                        if (M_TEN_CK == "1" && DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue5;
                        row1["tien_nt2"] = ck_thue5_nt;
                        row1["thue_suati"] = 5;
                        row1["ma_thue_i"] = "05";
                        row1["thue"] = LorlaNor.SysFunc.Round(ck_thue5 * 5 / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(ck_thue5_nt * 5 / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        DsPrint.Tables["TableCT"].Rows.Add(row1);
                    }
                }

                // Rate 8 group, coded "08". Example: ck 250 gives thue 20.
                if (dsthue8.Count() > 0)
                {
                    decimal ck_thue8 = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"));
                    decimal ck_thue8_nt = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"));
                    if (ck_thue8 != 0 || ck_thue8_nt != 0)
                    {
                        DataRow row1 = DsPrint.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;

                        if (M_TEN_CK == "1" && DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue8;
                        row1["tien_nt2"] = ck_thue8_nt;
                        row1["thue_suati"] = 8;
                        row1["ma_thue_i"] = "08";
                        row1["thue"] = LorlaNor.SysFunc.Round(ck_thue8 * 8 / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(ck_thue8_nt * 8 / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        DsPrint.Tables["TableCT"].Rows.Add(row1);
                    }
                }

                // Rate 10 group, coded "10". Example: ck 300 gives thue 30.
                if (dsthue10.Count() > 0)
                {
                    decimal ck_thue10 = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"));
                    decimal ck_thue10_nt = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"));
                    if (ck_thue10 != 0 || ck_thue10_nt != 0)
                    {
                        DataRow row1 = DsPrint.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;

                        if (M_TEN_CK == "1" && DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue10;
                        row1["tien_nt2"] = ck_thue10_nt;
                        row1["thue_suati"] = 10;
                        row1["ma_thue_i"] = "10";
                        row1["thue"] = LorlaNor.SysFunc.Round(ck_thue10 * 10 / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(ck_thue10_nt * 10 / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        DsPrint.Tables["TableCT"].Rows.Add(row1);
                    }
                }

                // Lines coded KT at rate 0 get their own discount row, coded KT, with zero tax.
                if (dsknThue.Count() > 0)
                {
                    decimal ck_knThue = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"));
                    decimal ck_knThue_nt = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"));
                    if (ck_knThue != 0 || ck_knThue_nt != 0)
                    {

                        DataRow row1 = DsPrint.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_knThue;
                        row1["tien_nt2"] = ck_knThue_nt;
                        row1["thue_suati"] = 0;
                        row1["ma_thue_i"] = "KT";
                        row1["thue"] = 0;
                        row1["thue_nt"] = 0;
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        DsPrint.Tables["TableCT"].Rows.Add(row1);
                    }
                }

                // Lines coded TH at rate 0 get their own discount row, coded TH, with zero tax.
                if (dsthueTH.Count() > 0)
                {
                    decimal ck_thueTH = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"));
                    decimal ck_thueTH_nt = Convert.ToDecimal(DsPrint.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"));
                    if (ck_thueTH != 0 || ck_thueTH_nt != 0)
                    {

                        DataRow row1 = DsPrint.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = DsPrint.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thueTH;
                        row1["tien_nt2"] = ck_thueTH_nt;
                        row1["thue_suati"] = 0;
                        row1["ma_thue_i"] = "TH";
                        row1["thue"] = 0;
                        row1["thue_nt"] = 0;
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        DsPrint.Tables["TableCT"].Rows.Add(row1);
                    }
                }

            }
            // Under QD635 the detail view keeps only ordinary lines (xu_ly "1") that have a so_ct,
            // the discount rows whose xu_ly matches the option, and stt_rec0 999 rows. The clause
            // is appended to the existing filter and starts with "and", so that filter must
            // already be non-empty, as the stt_rec filter set elsewhere is.
            if (StartUp.M_SD_QD635.Equals("1"))
            {
                string filter = DsPrint.Tables["TableCT"].DefaultView.RowFilter;
                if (M_THEM_CK_HDDT == "1")
                    DsPrint.Tables["TableCT"].DefaultView.RowFilter =
                        filter + " and (xu_ly = '1' and so_ct <> '' or xu_ly = '4' and stt_rec0 = '-1' or stt_rec0 = '999')";
                else if (M_THEM_CK_HDDT == "2")
                    DsPrint.Tables["TableCT"].DefaultView.RowFilter =
                        filter + " and (xu_ly = '1' and so_ct <> '' or xu_ly = '3' and stt_rec0 = '-1' or stt_rec0 = '999')";
            }
            // Numbers the visible detail rows in view order from 1. stt_rec0 999 rows get a blank
            // stt.
            int stt = 1;
            foreach (DataRowView drv in DsPrint.Tables["TableCT"].DefaultView)
            {
                if (drv["stt_rec0"] == "999") drv["stt"] = DBNull.Value;
                else
                {
                    drv["stt"] = stt;
                }
                stt++;
            }
            // Rebinds DsPrint, renumbers by voucher through SortData and pads the detail to
            // so_dong_in lines through InsertSubRow.
            GridSearch.DSource = DsPrint;
            SortData(DsPrint, false);
            GridSearch.InsertSubRow(DsPrint.Tables["TableCT"], so_dong_in);

        }

        /// <summary>
        /// Under QD635, adds xu_ly once per table and classifies every existing line: "1" by
        /// default, "4" for loai_vt "81" and "2" for km_ck "1" to "4". Once the column exists,
        /// later calls change nothing.
        /// </summary>
        private void UpdatePrintSource(DataSet ds)
        {
            var dtDetail = ds.Tables["TableCT"];
            if (StartUp.M_SD_QD635.Equals("1"))
            {
                if(!dtDetail.Columns.Contains("xu_ly"))
                {
                    dtDetail.Columns.Add("xu_ly");
                    int m = dtDetail.Rows.Count;
                    for (int i = 0; i < m; i++)
                    {
                        dtDetail.Rows[i]["xu_ly"] = "1";
                        if (dtDetail.Columns.Contains("loai_vt"))
                            if (dtDetail.Rows[i]["loai_vt"].ToString().Trim().Equals("81"))
                                dtDetail.Rows[i]["xu_ly"] = "4";
                        if (dtDetail.Columns.Contains("km_ck"))
                            if (!string.IsNullOrEmpty(dtDetail.Rows[i]["km_ck"].ToString().Trim()))
                            {
                                string[] arr = { "1", "2", "3", "4" };
                                if (arr.Any(x => x == dtDetail.Rows[i]["km_ck"].ToString().Trim()))
                                {
                                    dtDetail.Rows[i]["xu_ly"] = "2";
                                }
                            }
                    }
                    ds.Tables["TableCT"].AcceptChanges();
                }
            }
        }
        /// <summary>
        /// Same discount-row insertion as InsertRowCT, applied to a given data set. The export loop
        /// builds a separate set for each voucher, so this works on that set instead of DsPrint. It
        /// differs in three ways: promotional discounts apply only to voucher type HDA, the rate-0
        /// sum excludes only KT, and the QD635 row filter replaces any earlier filter. It returns
        /// the same data set it was given, also on the early return when tag 1 rows already exist.
        /// </summary>
        private DataSet InsertRowCT2(DataSet dsInput, string nd51)
        {
            UpdatePrintSource(dsInput);

            var ds = dsInput.Tables["TableCT"].DefaultView.ToTable().Select("tag = 1");
            if (ds.Count() > 0) return dsInput;
            string stt_rec = dsInput.Tables["TablePH"].DefaultView[0]["stt_rec"].ToString();
            if (dsInput.Tables["TablePH"].DefaultView[0]["t_ck"] == DBNull.Value)
                dsInput.Tables["TablePH"].DefaultView[0]["t_ck"] = 0;
            if (dsInput.Tables["TablePH"].DefaultView[0]["t_ck_nt"] == DBNull.Value)
                dsInput.Tables["TablePH"].DefaultView[0]["t_ck_nt"] = 0;
            var t_ck = Convert.ToDecimal(dsInput.Tables["TablePH"].DefaultView[0]["t_ck"]);
            var t_ck_nt = Convert.ToDecimal(dsInput.Tables["TablePH"].DefaultView[0]["t_ck_nt"]);

            // The discount including promotions is used only when M_TEMP_SUM_KM is "1", the
            // voucher type is HDA and the column exists.
            if (StartUp.M_TEMP_SUM_KM == "1" && SmVoucherLib.StartUpTrans.Ma_ct.Equals("HDA") && dsInput.Tables["TablePH"].Columns.Contains("t_ck_kem_km"))
                decimal.TryParse(dsInput.Tables["TablePH"].DefaultView[0]["t_ck_kem_km"].ToString().Trim(), out t_ck);
            if (StartUp.M_TEMP_SUM_KM == "1" && SmVoucherLib.StartUpTrans.Ma_ct.Equals("HDA") && dsInput.Tables["TablePH"].Columns.Contains("t_ck_kem_km_nt"))
                decimal.TryParse(dsInput.Tables["TablePH"].DefaultView[0]["t_ck_kem_km_nt"].ToString().Trim(), out t_ck_nt);
            string M_THEM_CK_HDDT = JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim();
            // Same two modes as InsertRowCT. Single-row mode covers the whole header discount, and
            // multi-rate mode adds one row per tax group.
            if (M_THEM_CK_HDDT == "1" || (StartUp.M_MUTI_TAX_HDDT == "0" && M_THEM_CK_HDDT == "2"))
            {
                if (t_ck != 0 || t_ck_nt != 0)
                {
                    DataRow row1 = dsInput.Tables["TableCT"].NewRow();
                    row1["stt_rec"] = stt_rec;
                    row1["stt_rec0"] = -1;
                    if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                        row1["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                    else
                        row1["ten_vt"] = "Chiết khấu";

                    row1["ten_vt2"] = "Discount";
                    row1["tien2"] = t_ck;
                    row1["tien_nt2"] = t_ck_nt;
                    if (StartUp.M_MUTI_TAX_HDDT == "0" && M_THEM_CK_HDDT == "2")
                    {
                        row1["ma_thue_i"] = dsInput.Tables["TablePH"].DefaultView[0]["ma_thue"].ToString().Trim();
                        row1["thue_suati"] = dsInput.Tables["TablePH"].DefaultView[0]["thue_suat"].ToString().Trim();
                        decimal suat = Convert.ToDecimal(dsInput.Tables["TablePH"].DefaultView[0]["thue_suat"].ToString().Trim());
                        row1["thue"] = LorlaNor.SysFunc.Round(t_ck * suat / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt * suat / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                    }
                    row1["tag"] = 1;
                    if (StartUp.M_SD_QD635.Equals("1"))
                    {
                        if (StartUp.M_MUTI_TAX_HDDT == "0" && M_THEM_CK_HDDT == "2") row1["xu_ly"] = "3";
                        else row1["xu_ly"] = "4";
                    }
                    dsInput.Tables["TableCT"].Rows.Add(row1);
                }
            }
            else if (StartUp.M_MUTI_TAX_HDDT == "1" && M_THEM_CK_HDDT == "2")
            {
                var dsthue0 = dsInput.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 0
                                && x["ma_thue_i"].ToString().Trim() != "KT" && x["ma_thue_i"].ToString().Trim() != "TH"
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthue5 = dsInput.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 5
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthue8 = dsInput.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 8
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthue10 = dsInput.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 10
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                //hàng ẩn
                var dsknThue = dsInput.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 0
                                && x["ma_thue_i"].ToString().Trim() == "KT" && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthueTH = dsInput.Tables[1]
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 0
                                && x["ma_thue_i"].ToString().Trim() == "TH" && x["stt_rec"].ToString().Trim() == stt_rec);
                //thuế suất
                if (dsthue0.Count() > 0)
                {
                    // Unlike the group check above, this sum excludes KT lines only, so rate-0 TH
                    // lines are counted here and again in the TH row below.
                    decimal ck_thue0 = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i <> 'KT' and stt_rec = '" + stt_rec + "'"));
                    decimal ck_thue0_nt = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i <> 'KT' and stt_rec = '" + stt_rec + "'"));
                    if (ck_thue0 != 0 || ck_thue0_nt != 0)
                    {

                        DataRow row1 = dsInput.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue0;
                        row1["tien_nt2"] = ck_thue0_nt;
                        row1["thue_suati"] = 0;
                        row1["ma_thue_i"] = "00";
                        row1["thue"] = 0;
                        row1["thue_nt"] = 0;
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        dsInput.Tables["TableCT"].Rows.Add(row1);
                    }
                }

                if (dsthue5.Count() > 0)
                {
                    decimal ck_thue5 = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"));
                    decimal ck_thue5_nt = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"));
                    if (ck_thue5 != 0 || ck_thue5_nt != 0)
                    {
                        DataRow row1 = dsInput.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;

                        if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue5;
                        row1["tien_nt2"] = ck_thue5_nt;
                        row1["thue_suati"] = 5;
                        row1["ma_thue_i"] = "05";
                        row1["thue"] = LorlaNor.SysFunc.Round(ck_thue5 * 5 / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(ck_thue5_nt * 5 / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        dsInput.Tables["TableCT"].Rows.Add(row1);
                    }
                }

                if (dsthue8.Count() > 0)
                {
                    decimal ck_thue8 = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"));
                    decimal ck_thue8_nt = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"));
                    if (ck_thue8 != 0 || ck_thue8_nt != 0)
                    {
                        DataRow row1 = dsInput.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;

                        if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue8;
                        row1["tien_nt2"] = ck_thue8_nt;
                        row1["thue_suati"] = 8;
                        row1["ma_thue_i"] = "08";
                        row1["thue"] = LorlaNor.SysFunc.Round(ck_thue8 * 8 / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(ck_thue8_nt * 8 / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        dsInput.Tables["TableCT"].Rows.Add(row1);
                    }
                }

                if (dsthue10.Count() > 0)
                {
                    decimal ck_thue10 = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"));
                    decimal ck_thue10_nt = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"));
                    if (ck_thue10 != 0 || ck_thue10_nt != 0)
                    {
                        DataRow row1 = dsInput.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;

                        if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue10;
                        row1["tien_nt2"] = ck_thue10_nt;
                        row1["thue_suati"] = 10;
                        row1["ma_thue_i"] = "10";
                        row1["thue"] = LorlaNor.SysFunc.Round(ck_thue10 * 10 / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(ck_thue10_nt * 10 / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        dsInput.Tables["TableCT"].Rows.Add(row1);
                    }
                }

                if (dsknThue.Count() > 0)
                {
                    decimal ck_knThue = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"));
                    decimal ck_knThue_nt = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"));
                    if (ck_knThue != 0 || ck_knThue_nt != 0)
                    {

                        DataRow row1 = dsInput.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_knThue;
                        row1["tien_nt2"] = ck_knThue_nt;
                        row1["thue_suati"] = 0;
                        row1["ma_thue_i"] = "KT";
                        row1["thue"] = 0;
                        row1["thue_nt"] = 0;
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        dsInput.Tables["TableCT"].Rows.Add(row1);
                    }
                }

                if (dsthueTH.Count() > 0)
                {
                    decimal ck_thueTH = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"));
                    decimal ck_thueTH_nt = Convert.ToDecimal(dsInput.Tables[1].Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"));
                    if (ck_thueTH != 0 || ck_thueTH_nt != 0)
                    {

                        DataRow row1 = dsInput.Tables["TableCT"].NewRow();
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = dsInput.Tables["TablePH"].DefaultView[0]["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thueTH;
                        row1["tien_nt2"] = ck_thueTH_nt;
                        row1["thue_suati"] = 0;
                        row1["ma_thue_i"] = "TH";
                        row1["thue"] = 0;
                        row1["thue_nt"] = 0;
                        row1["tag"] = 1;
                        if (StartUp.M_SD_QD635.Equals("1")) row1["xu_ly"] = "3";
                        dsInput.Tables["TableCT"].Rows.Add(row1);
                    }
                }

            }

            // Under QD635 the filter is rebuilt from "1 = 1" instead of being appended, so any
            // earlier stt_rec filter on this table is dropped. Each export set holds only one
            // voucher.
            if (StartUp.M_SD_QD635.Equals("1"))
            {
                string filter = dsInput.Tables["TableCT"].DefaultView.RowFilter;
                if (M_THEM_CK_HDDT == "1")
                    dsInput.Tables["TableCT"].DefaultView.RowFilter =
                        "1 = 1  and (xu_ly = '1' and so_ct <> '' or xu_ly = '4' and stt_rec0 = '-1' or stt_rec0 = '999')";
                else if (M_THEM_CK_HDDT == "2")
                    dsInput.Tables["TableCT"].DefaultView.RowFilter =
                        "1 = 1 and (xu_ly = '1' and so_ct <> '' or xu_ly = '3' and stt_rec0 = '-1' or stt_rec0 = '999')";
            }
            // Unlike InsertRowCT, the counter advances only on numbered rows, so the numbers have
            // no gaps.
            int stt = 1;
            foreach (DataRowView drv in dsInput.Tables["TableCT"].DefaultView)
            {
                // hàng tiền CK có số tt rỗng, không cần add thêm 1
                if (drv["stt_rec0"] == "999") drv["stt"] = DBNull.Value;
                else
                {
                    drv["stt"] = stt; stt++;
                }
            }

            // Binds this set, renumbers it and pads its detail through the HDA overload of
            // InsertSubRow.
            GridSearch.DSource = dsInput;
            SortData(dsInput, false);
            GridSearch.InsertSubRow("HDA", "TableCT");
            // The view ends sorted by stt_rec0, which overrides the sort that SortData set.
            dsInput.Tables["TableCT"].DefaultView.Sort = "stt_rec0";

            return dsInput;
        }
        private void ResetTableCt() // khôi phục lại bảng dữ liệu TableCT ban đầu sau khi in báo cáo
        {
            // The stt_rec is read from the current DsPrint before it is replaced, so the restored
            // copy shows the same voucher.
            string stt_rec = DsPrint.Tables["TablePH"].DefaultView[0]["stt_rec"].ToString();
            if (DsTmpPrint != null)
            {
                // Every print-time change to DsPrint is discarded, including discount rows, banner
                // text and the copy number. Only the snapshot taken in Form_Loaded remains, with
                // its views filtered to this voucher and sorted by line.
                DsPrint = DsTmpPrint.Copy();
                DsPrint.Tables["TablePH"].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                DsPrint.Tables["TableCT"].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                DsPrint.Tables["TableCT"].DefaultView.Sort = "stt_rec0";
                GridSearch.DSource = DsPrint;
            }
        }
        /// <summary>
        /// Prints the current voucher with the selected report. It takes one of three paths: a
        /// continuous report over table1, an accounting slip from GetPhieuht, or an invoice printed
        /// once per copy pass with copy banners. The invoice path records the print count and
        /// restores DsPrint afterwards. The form closes after the continuous and invoice paths; the
        /// accounting-slip path leaves it open.
        /// </summary>
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!CheckValid()) return;
            // When licensing is per unit, a voucher of another unit (ma_dvcs) cannot be printed.
            if (SmReport.Report.Checker.IsLicByUnit() && SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The line count comes from the text box at print time, not from the value read in the
            // constructor.
            so_dong_in = (int)txtso_dong.nValue;
            // Saves the edited print-info row before any path copies from it into the print data.
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            string stt_rec = (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());

            // A continuous report prints from table1 built for this single voucher.
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceLT(stt_rec);
                UpdateEmptyVonToDataPrint();
                GridSearch.V_In(1);
                Close();
            }
            else if (IsPhieuht())
            {
                // The accounting slip prints from its own data set. The buyer and storekeeper
                // fields are copied from PhinInfo's gc02 and gc03.
                GridSearch.DSource = StartUp.GetPhieuht(stt_rec);
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0],
                    "nguoi_mua_hang=gc02;ho_ten_thukho=gc03");
                GridSearch.V_In(1);
            }
            else
            {
                #region Phiên bản giải mã dữ liệu
                // Replaces template, series and number with the electronic-invoice values, then
                // recalculates totals before printing.
                hddt();
                FixData(DsPrint);
                // Nothing is printed when the copies box is empty. The form still closes.
                if (txtlien.Value != null)
                {
                    #region nếu số lần in khác 0
                    int sl_in = Convert.ToInt32(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"]);
                    DataRowView drv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
                    string mauTuIn = drv["mau_tu_in"].ToString();
                    string nd51 = drv["nd51"].ToString();
                    // Reprinting an ND51 self-print template that has been printed before (sl_in
                    // above 0) requires a new login. A cancelled login aborts the print and leaves
                    // the form open.
                    if (mauTuIn == "1" && nd51 == "1" && sl_in > 0)
                    {
                        FrmLogin frmlogin = new FrmLogin();
                        frmlogin.ShowDialog();
                        if (!frmlogin.IsLogined) return;
                    }
                    #endregion
                    #region Thiết lập lại Table PHin
                    // Copies the bound print-info values into the first visible header row,
                    // mapping gc02 to nguoi_mua_hang and gc03 to ho_ten_thukho.
                    SmVoucherLib.StartUpTrans.UpdateFromPhIn(DataContext as DataTable,
                        DsPrint.Tables[0].DefaultView[0].Row, "nguoi_mua_hang=gc02;ho_ten_thukho=gc03");
                    #endregion


                    int iinlai = 1, Case1 = 0, Case2 = 0;

                    #region Cap nhat trang thai ban sao
                    // so_lien counts the copies printed so far for this report and voucher. Case1
                    // is the invoice's copy count so_lien_hd. Case2 is the number of copies that
                    // need verification.
                    int so_lien = Convert.ToInt32(SmVoucherLib.StartUpTrans.GetSo_lien(GridSearch.XGReport.ActiveRecord as DataRecord,
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
                    int.TryParse(DsPrint.Tables["TablePH"].DefaultView[0]["so_lien_hd"].ToString(), out Case1);
                    int.TryParse(SmVoucherLib.StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out Case2);

                    // Before the loop, the banner shows BẢN SAO when the copies printed so far
                    // exceed the invoice's copy count, or when the voucher has been printed
                    // before.
                    if (so_lien > Case1)
                        //nếu vượt số liên -> bản sao
                        DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";
                    if (sl_in >= 1)
                        DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";
                    #endregion

                    #region Gộp record giống nhau
                    string report_name = drv["report"].ToString().Trim().ToUpper();
                    if (JalroTra.Sys.Data.ToBool(drv["is_gopvt"]))
                        FrmINSocthda.GopVt(DsPrint.Tables[0], DsPrint.Tables[1]);
                    #endregion
                    #region In liên
                    // Number of passes is the requested copies divided by the report's copies per
                    // page, rounded up. Example: 3 copies with so_lien 2 gives 2 passes.
                    int lienEnd = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(txtlien.Text) /
                                                               Convert.ToDouble(
                                                                   ((DataRecord)GridSearch.XGReport.ActiveRecord)
                                                                   .Cells["so_lien"].Value)));
                    while (iinlai <= lienEnd)
                    {
                        // so_lien in the header carries the pass number, which the template can
                        // print as the copy number.
                        DsPrint.Tables["TablePH"].DefaultView[0]["so_lien"] = iinlai;

                        // Within the invoice's copy count, a pass prints without the banner only
                        // when its number lies above the copies already printed and at most
                        // so_lien_hd, and the voucher has never been printed. Example: 0 printed,
                        // so_lien_hd 3, sl_in 0 gives passes 1 to 3 plain and pass 4 BẢN SAO.
                        if (so_lien <= Case1) // nếu so liên < so liên hóa đơn (Của Mẫu hóa đơn)
                        {
                            #region attach banner bản sao
                            if (!((iinlai > so_lien) && (iinlai <= Case1)) || (sl_in >= 1))
                                DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";
                            else
                                DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"] = "";
                            #endregion
                        }
                        // The discount rows are added on the first pass only, because later passes
                        // see the tag 1 rows and return early.
                        InsertRowCT(nd51);
                        UpdateEmptyVonToDataPrint();
                        // The second argument is true while the pass is within the verification
                        // count Case2 and carries no banner.
                        GridSearch.V_In(1, Case2 >= iinlai && string.IsNullOrEmpty(DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"].ToString()));
                        iinlai++;
                    }

                    #endregion

                    #region Cập nhật lại số lần in
                    // For ND51 reports, a successful print writes the entered copy count to the
                    // print log and reloads sl_in, so the next print shows the BẢN SAO banner.
                    if (nd51 == "1" && GridSearch.PrintSuccess)
                    {
                        SmVoucherLib.StartUpTrans.UpdateSl_in(stt_rec, drv["id"].ToString(), txtlien.Text);
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = SmVoucherLib.StartUpTrans.GetSl_in(stt_rec);

                    }
                    // Restores DsPrint from the snapshot. The payment method is then written into
                    // the restored copy.
                    ResetTableCt();
                    DsPrint.Tables["TablePH"].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                    #endregion

                }
                #endregion
                // Closes the form after the invoice path.
                Close();
            }
        }

        /// <summary>
        /// Same sum as the first overload, but the voucher is always the first visible header row
        /// of DsTrans, compared untrimmed.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname, int km)
        {
            decimal sum = 0;
            var result = datatable.AsEnumerable().Where(r => (r.RowState != DataRowState.Deleted) && (r.RowState != DataRowState.Detached)).Where(b => b.Field<string>("stt_rec") == SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() && b.Field<string>("km_ck") == km.ToString()).Sum(x => x.Field<decimal?>(columnname));
            if (result.HasValue)
                sum = JalroTra.Sys.Data.ToDec(result);
            return sum;
        }
        /// <summary>
        /// Sums a column over all live rows of one voucher, whatever km_ck they have. AddTienCL
        /// uses it for header totals.
        /// </summary>
        private decimal SumFunction(DataTable tb, string colName, string stt_rec)
        {
            decimal sum = 0;
            var result = tb.AsEnumerable().Where(r => (r.RowState != DataRowState.Deleted) && (r.RowState != DataRowState.Detached)).Where(b => b.Field<string>("stt_rec") == stt_rec).Sum(x => x.Field<decimal?>(colName));
            if (result.HasValue)
                sum = JalroTra.Sys.Data.ToDec(result);
            return sum;
        }
        #region CreareTableInfo and TableMST
        /// <summary>
        /// Builds the one-row table TableInfo with the company fields M_PHONE, M_MST, M_Ten_CTY,
        /// M_DIA_CHI, M_TK_NH and M_CUC_THUE. The values come from the system options and variables
        /// and are set as column defaults, so the single added row picks them all up.
        /// </summary>
        private DataTable CreateTableInfo()
        {
            DataTable newTable = new DataTable();
            //Create DataTable
            newTable.TableName = "TableInfo";

            DataColumn m_mst = new DataColumn("M_PHONE", typeof(string));
            m_mst.DefaultValue = JalroTra.Sys.Option.M_PHONE;
            newTable.Columns.Add(m_mst);

            m_mst = new DataColumn("M_MST", typeof(string));
            m_mst.DefaultValue = JalroTra.Sys.Option.M_MA_THUE;
            newTable.Columns.Add(m_mst);

            m_mst = new DataColumn("M_Ten_CTY", typeof(string));
            m_mst.DefaultValue = JalroTra.Sys.Var.M_TEN_CTY;
            newTable.Columns.Add(m_mst);

            m_mst = new DataColumn("M_DIA_CHI", typeof(string));
            m_mst.DefaultValue = JalroTra.Sys.Var.M_DIA_CHI;
            newTable.Columns.Add(m_mst);

            m_mst = new DataColumn("M_TK_NH", typeof(string));
            m_mst.DefaultValue = JalroTra.Sys.Option.M_TK_NH;
            newTable.Columns.Add(m_mst);

            m_mst = new DataColumn("M_CUC_THUE", typeof(string));
            m_mst.DefaultValue = JalroTra.Sys.Option.M_CUC_THUE;
            newTable.Columns.Add(m_mst);


            // NewRow applies the column defaults, so this row carries the values without explicit
            // assignments.
            DataRow newRow = newTable.NewRow();
            newTable.Rows.Add(newRow);

            return newTable;
        }
        /// <summary>
        /// Splits a tax code into one string column per character, m1, m2 and so on, in a one-row
        /// table that templates print in boxes. Codes shorter than 14 characters are padded with
        /// empty columns up to m14. Longer codes get as many columns as they have characters.
        /// Example: a 10-character code fills m1 to m10, and m11 to m14 are empty.
        /// </summary>
        public static DataTable CreateTableMST(string ma_so_thue, string tablename)
        {
            DataTable dataTable = new DataTable();
            //Create DataTable
            dataTable.TableName = tablename;

            int len = ma_so_thue.Length;
            int i = 0;
            DataColumn donvi_mst;
            for (i = 0; i < len; i++)
            {
                donvi_mst = new DataColumn("m" + (i + 1).ToString(), typeof(string));
                donvi_mst.DefaultValue = ma_so_thue.Substring(i, 1);
                dataTable.Columns.Add(donvi_mst);
            }
            // i continues from the code length, so the padding starts with the next column number.
            while (i < 14)
            {
                donvi_mst = new DataColumn("m" + (i + 1).ToString(), typeof(string));
                donvi_mst.DefaultValue = "";
                dataTable.Columns.Add(donvi_mst);
                i++;
            }
            DataRow donvi_newRow = dataTable.NewRow();
            dataTable.Rows.Add(donvi_newRow);
            return dataTable;
        }

        #endregion


        /// <summary>
        /// Prints continuously every voucher held in DsTrans. Continuous reports go through table1,
        /// and accounting slips print one per voucher. Invoice reports rebuild DsPrint from the
        /// whole transaction set and loop over its vouchers and copy passes, applying the same
        /// banner, login and print-count rules as btnin_Click. Afterwards the views point back at
        /// the voucher the form opened with, and DsPrint is restored.
        /// </summary>
        private void btnin_lt_Click(object sender, RoutedEventArgs e)
        {
            #region CheckValid
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!CheckValid()) return;
            // Unit check over the whole data source, because several vouchers may be printed.
            if (!SmReport.Report.Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            #endregion
            #region Cau hinh so dong in

            #region Cấu hình số dòng in
            so_dong_in = (int)txtso_dong.nValue;

            #endregion
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            #endregion
            if (GridSearch.IsSelectedInlt)
            {
                // GetSttList gives all the voucher keys of DsTrans, so one continuous source
                // covers every voucher.
                LoadDsSourceLT(StartUp.GetSttList(SmVoucherLib.StartUpTrans.DsTrans));
                UpdateEmptyVonToDataPrint();
                GridSearch.V_In(1);
                Close();
            }
            else
            {

                // DsPrint becomes a copy of every voucher in the transaction set, renamed the way
                // the templates expect.
                DsPrint = SmVoucherLib.StartUpTrans.DsTrans.Copy();
                DsPrint.Tables[0].TableName = "TablePH";
                DsPrint.Tables[1].TableName = "TableCT";

                // The header total columns are overwritten with the totals that include
                // promotions, and the tax-registered customer name replaces ten_kh when present.
                foreach (DataRow r in DsPrint.Tables[0].Rows)
                {
                    if (r["ten_kh_thue"].ToString() != "")
                        r["ten_kh"] = r["ten_kh_thue"];
                    r["t_tien_nt2"] = r["t_tien_sau_ck_nt"] = r["t_th_sau_ck_kem_km_nt"];
                    r["t_tien2"] = r["t_tien_sau_ck"] = r["t_th_sau_ck_kem_km"];
                    r["t_thue_nt"] = r["t_thue_kem_km_nt"];
                    r["t_thue"] = r["t_thue_kem_km"];
                    r["t_tt_nt"] = r["t_tt_kem_km_nt"];
                    r["t_tt"] = r["t_tt_kem_km"];
                }

                // Adds tien_add_cl and its header sums before taxes are computed.
                AddTienCL(DsPrint);

                // The conversion-unit columns start from the base quantity and prices. The stored
                // procedure below then overwrites them where it has values.
                foreach (DataRow r in DsPrint.Tables[1].Rows)
                {
                    r["dvt_qd"] = r["dvt_qd"];
                    r["sl_qd"] = r["so_luong"];
                    r["gia_qd_nt"] = r["gia_nt"];
                    r["gia_qd"] = r["gia"];
                    r["gia_qd_nt2"] = r["gia_nt2"];
                    r["gia_qd2"] = r["gia2"];

                    // Promotional lines (km_ck neither empty nor "0") get the promotion's print
                    // names appended. Example: ten_vt "Item A" with ten_km_in "Gift" becomes "Item
                    // A - Gift".
                    string km_ck = r["km_ck"].ToString().Trim();
                    if ((km_ck != "") && (km_ck != "0"))
                    {
                        DataRow km = StartUp.GetKm(km_ck);
                        if (km != null)
                        {
                            string ten_km_in = km["ten_km_in"].ToString().Trim();
                            string ten_km_in2 = km["ten_km_in2"].ToString().Trim();
                            if (ten_km_in != "")
                                r["ten_vt"] = r["ten_vt"].ToString().Trim() + " - " + ten_km_in;
                            if (ten_km_in2 != "")
                                r["ten_vt2"] = r["ten_vt2"].ToString().Trim() + " - " + ten_km_in2;
                        }
                    }
                }
                FrmINSocthda.CalTax(DsPrint.Tables[0], DsPrint.Tables[1]);
                FixData(DsPrint);
                String f_stt_rec = DsPrint.Tables["TablePH"].Rows[0]["stt_rec"].ToString();
                // Conversion quantities and prices come from the stored procedure for the voucher
                // in the first header row, with its key passed as a parameter.
                SqlCommand getslqd = new SqlCommand("EXEC dbo.[INSOCTHDA-Getslqd] @stt_rec");
                getslqd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = f_stt_rec;
                DataSet slqd = JalroTra.Sql.ExcuteReader(getslqd);
                if (slqd != null && slqd.Tables.Count > 0)
                {
                    if (slqd.Tables[0].Rows.Count > 0)
                    {
                        decimal sl = 0, tong_sl = 0;
                        foreach (DataRow r in slqd.Tables[0].Rows)
                        {
                            // Each returned row is matched to detail lines by stt_rec0 compared as
                            // text, across all vouchers in the copy.
                            EnumerableRowCollection<DataRow> detail_r = DsPrint.Tables[1].AsEnumerable().Where(c => c.Field<string>("stt_rec0") == r["stt_rec0"].ToString());
                            foreach (DataRow dr_r in detail_r)
                            {
                                dr_r["dvt_qd"] = r["dvt_qd"];
                                dr_r["sl_qd"] = sl = (decimal)r["sl_qd"];
                                dr_r["gia_qd_nt"] = r["gia_qd_nt"];
                                dr_r["gia_qd"] = r["gia_qd"];
                                dr_r["gia_qd_nt2"] = r["gia_qd_nt2"];
                                dr_r["gia_qd2"] = r["gia_qd2"];
                            }
                        }
                    }
                }
                // The voucher's conversion quantity total is the sum of sl_qd over its km_ck "0"
                // lines, stored on the DsTrans row at FrmINSocthda.iRow.
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[FrmINSocthda.iRow]["t_sl_qd"] = SumFunction(DsPrint.Tables[1], "sl_qd", 0); ;

                #region Liên
                // Columns the templates read: copy number (default 1), original document count
                // (default 0) and the BẢN SAO banner text (default empty).
                DataColumn newcolslien = new DataColumn("so_lien", typeof(int));
                newcolslien.DefaultValue = 1;
                DsPrint.Tables["TablePH"].Columns.Add(newcolslien);
                newcolslien = new DataColumn("so_ct_goc", typeof(int));
                newcolslien.DefaultValue = 0;
                DsPrint.Tables["TablePH"].Columns.Add(newcolslien);
                newcolslien = new DataColumn("ban_sao", typeof(string));
                newcolslien.DefaultValue = "";
                DsPrint.Tables["TablePH"].Columns.Add(newcolslien);
                #endregion
                #region tag
                // Detail columns for the discount-row marker tag (0 by default) and the printed
                // line number stt.
                DataColumn newcol = new DataColumn("tag", typeof(int));
                newcol.DefaultValue = 0;
                DsPrint.Tables["TableCT"].Columns.Add(newcol);
                newcol = new DataColumn("stt", typeof(string));
                newcol.DefaultValue = "";
                DsPrint.Tables["TableCT"].Columns.Add(newcol);
                #endregion
                // The views start on the first voucher, with its lines ordered by stt_rec0.
                DsPrint.Tables["TablePH"].DefaultView.RowFilter = "stt_rec= '" + f_stt_rec + "'";
                DsPrint.Tables["TableCT"].DefaultView.RowFilter = "stt_rec= '" + f_stt_rec + "'";
                DsPrint.Tables["TableCT"].DefaultView.Sort = "stt_rec0";

                // Adds the currency table, company info and both tax-code tables: the seller's
                // code from the options and the buyer's code from the first header row.
                DsPrint.Tables.Add(StartUp.GetDmnt());
                DsPrint.Tables.Add(CreateTableInfo());
                DsPrint.Tables.Add(CreateTableMST(JalroTra.Sys.Option.M_MA_THUE, "TableMST_NB"));
                DsPrint.Tables.Add(CreateTableMST(DsPrint.Tables["TablePH"].Rows[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM"));

                DataRowView drv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
                string nd51 = drv["nd51"].ToString();
                string mauTuIn = drv["mau_tu_in"].ToString();
                #region Xac nhan chon ky bien ban lien tiep
                // flag becomes true when a header row from the second onward has tinh_trang_hddt
                // other than "0". With an ND51 self-print template, that requires a login before
                // printing.
                bool flag = false;
                #region Duyệt trạng thái, kiểm tra có phải hóa đơn nháp hay không
                for (int i = 1; i < DsPrint.Tables[0].Rows.Count; i++)
                {
                    if (DsPrint.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0"))
                        continue;
                    else
                    {
                        flag = true;
                        break;
                    }
                }
                #endregion
                if (flag)
                    if (mauTuIn == "1" && nd51 == "1")
                    {
                        FrmLogin frmlogin = new FrmLogin();
                        frmlogin.ShowDialog();
                        if (!frmlogin.IsLogined) return;
                    }
                #endregion
                #region not PHieu HT
                // Under invoice management, self-print templates cannot be printed continuously.
                if (StartUp.IsQLHD && mauTuIn == "1")
                {
                    JalroTra.ExMessageBox.Show(395, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                #endregion

                #region In Liên tục nhiều chứng từ
                // With M_IN_HOI_CK "1" nothing is printed unless the user confirms, and in that
                // case the form stays open.
                {
                    if (JalroTra.Sys.Option.M_IN_HOI_CK != "1" || JalroTra.ExMessageBox.Show(400, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                        MessageBoxResult.Yes)
                    {
                        // Copies buyer and storekeeper names from PhinInfo into every header row
                        // before printing.
                        SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo,
                            DsPrint.Tables[0], "nguoi_mua_hang=gc02;ho_ten_thukho=gc03");
                        // Accounting slips print one by one from GetPhieuht data, and the handler
                        // returns without closing the form.
                        if (IsPhieuht())
                        {
                            for (int i = 1; i < DsPrint.Tables[0].Rows.Count; i++)
                            {
                                GridSearch.DSource = StartUp.GetPhieuht(DsPrint.Tables[0].Rows[i]["stt_rec"].ToString());
                                SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, DsPrint.Tables[0], "nguoi_mua_hang=gc02;ho_ten_thukho=gc03");
                                UpdateEmptyVonToDataPrint();
                                GridSearch.V_In(1);
                            }
                            return;
                        }
                        #region Biến khai báo 
                        List<int> so_ct0_list = new List<int>();
                        #region Cập nhật số chứng từ gốc
                        // Every voucher gets the original document count typed in txtctu0.
                        if (DsPrint.Tables[0].Columns.Contains("so_ct_goc"))
                        {
                            for (int i = 0; i < DsPrint.Tables[0].Rows.Count; i++)
                                DsPrint.Tables[0].Rows[i]["so_ct_goc"] = txtctu0.nValue;
                        }
                        DsPrint.Tables[0].AcceptChanges();
                        #endregion
                        string report_name = drv["report"].ToString().Trim().ToUpper();
                        if (JalroTra.Sys.Data.ToBool(drv["is_gopvt"]))
                            FrmINSocthda.GopVt(DsPrint.Tables[0], DsPrint.Tables[1]);
                        #endregion

                        #region Vòng for in bình thường không có liên
                        // With an empty copies box nothing prints, but the form still closes.
                        if (txtlien.Value != null)
                        {
                            int rw = FrmINSocthda.iRow;
                            int iinlai = 1, Case1 = 0, Case2 = 0, Case3 = 0;
                            bool logined = false;
                            // Case2 is the verification count from DmctInfo. It stays 0 when the
                            // value is not numeric.
                            int.TryParse(SmVoucherLib.StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out Case2);
                            #region Check số lần in
                            // For ND51 vouchers with sd_hddt_yn "1" and template type "2", the
                            // print log is updated when the grid's PrintSuccess flag is set. The
                            // flag still holds the outcome of an earlier print at this point.
                            for (int i = 1; i < DsPrint.Tables[0].Rows.Count; i++)
                            {
                                if (nd51 == "1" && DsPrint.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Trim().Equals("1"))
                                {
                                    f_stt_rec = DsPrint.Tables[0].Rows[i]["stt_rec"].ToString();
                                    if (mauTuIn == "2" && GridSearch.PrintSuccess)
                                    {
                                        SmVoucherLib.StartUpTrans.UpdateSl_in(f_stt_rec, drv["id"].ToString(),
                                            txtlien.Text);
                                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] =
                                            SmVoucherLib.StartUpTrans.GetSl_in(f_stt_rec);
                                    }
                                }
                            }
                            #endregion
                            #region Số lượt in theo liên

                            // Passes per voucher follow the same rounding-up rule as in
                            // btnin_Click.
                            int lienEnd = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(txtlien.Text) /
                                                                       Convert.ToDouble(((DataRecord)GridSearch.XGReport.ActiveRecord).Cells["so_lien"].Value)));
                            #endregion

                            #region Vòng không có liên
                            // The outer loop visits each voucher and the inner loop its copy
                            // passes. The views and the buyer tax-code table are refiltered on
                            // every pass, so the template sees only that voucher.
                            for (int i = 1; i < DsPrint.Tables[0].Rows.Count; i++)
                            {
                                iinlai = 1;
                                while (iinlai <= lienEnd)
                                {
                                    f_stt_rec = DsPrint.Tables[0].Rows[i]["stt_rec"].ToString();
                                    DsPrint.Tables["TablePH"].DefaultView.RowFilter = "stt_rec= '" + f_stt_rec + "'";
                                    DsPrint.Tables["TableCT"].DefaultView.RowFilter = "stt_rec= '" + f_stt_rec + "'";
                                    DsPrint.Tables["TableCT"].DefaultView.Sort = "stt_rec0";

                                    DsPrint.Tables["TableMST_NM"].Rows.Clear();
                                    DsPrint.Tables["TableMST_NM"].Rows.Add(FrmINSocthda.CreateTableMST(DsPrint.Tables["TablePH"].DefaultView[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Rows[0].ItemArray);
                                    // The copies already printed for a voucher are read once, on
                                    // its first pass. The list entry of row i therefore sits at
                                    // index i - 1.
                                    if (iinlai == 1)
                                        so_ct0_list.Add(Convert.ToInt32(SmVoucherLib.StartUpTrans.GetSo_lien(GridSearch.XGReport.ActiveRecord as DataRecord,
                                            f_stt_rec)));

                                    // Vouchers with status "3" are skipped entirely: no banner, no
                                    // login and no print.
                                    if (DsPrint.Tables[0].Rows[i]["status"].ToString() != "3")
                                    {
                                        Case1 = so_ct0_list[i - 1];
                                        int.TryParse(DsPrint.Tables["TablePH"].DefaultView[0]["so_lien_hd"].ToString(),
                                            out Case3);
                                        int int_sl_in =
                                            Convert.ToInt32(DsPrint.Tables["TablePH"].DefaultView[0]["sl_in"]);
                                        if (int_sl_in >= 1)
                                            DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                        if (Case1 > Case3)
                                            DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                        else
                                        {
                                            // Same banner rule as btnin_Click. A voucher already
                                            // printed, or one whose printed copies exceed its
                                            // so_lien_hd, always shows BẢN SAO.
                                            if (!((iinlai > Case1) && (iinlai <= Case3)) || (int_sl_in >= 1))
                                                DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                            else
                                                DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"] = "";
                                        }
                                        #region not phieu ht
                                        DsPrint.Tables["TablePH"].DefaultView[0]["so_lien"] = iinlai;

                                        // Reprinting a self-print template asks for a login at
                                        // most once per run. A cancelled login stops the whole run
                                        // with the form left open.
                                        if (mauTuIn == "1" && int_sl_in > 0 && !logined)
                                        {
                                            FrmLogin frmlogin = new FrmLogin();
                                            frmlogin.ShowDialog();
                                            if (!frmlogin.IsLogined) return;
                                            logined = true;
                                        }    
                                        #endregion
						                InsertRowCT(mauTuIn);
                                        UpdateEmptyVonToDataPrint();
                                        GridSearch.V_In(1, Case2 >= iinlai && string.IsNullOrEmpty(DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"].ToString()));

                                        #region update sl_in
                                        // For self-print templates, the print count is recorded
                                        // after a successful first pass, so later passes and
                                        // vouchers see the updated sl_in.
                                        if ((mauTuIn == "1") && (iinlai == 1) && GridSearch.PrintSuccess)
                                        {
                                            SmVoucherLib.StartUpTrans.UpdateSl_in(f_stt_rec, drv["id"].ToString(),
                                                txtlien.Text);
                                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] =
                                                SmVoucherLib.StartUpTrans.GetSl_in(f_stt_rec);
                                        }
                                        #endregion
                                    }
                                    iinlai++;
                                }
                            }
                            #endregion

                            // Points the views back at the voucher at FrmINSocthda.iRow, then
                            // restores DsPrint from the snapshot.
                            DsPrint.Tables["TablePH"].DefaultView.RowFilter = "stt_rec= '" + DsPrint.Tables["TablePH"].Rows[rw]["stt_rec"].ToString() + "'";
                            DsPrint.Tables["TableCT"].DefaultView.RowFilter = "stt_rec= '" + DsPrint.Tables["TablePH"].Rows[rw]["stt_rec"].ToString() + "'";
                            DsPrint.Tables["TableCT"].DefaultView.Sort = "stt_rec0";
                            DsPrint.Tables["TableMST_NM"].Rows.Clear();
                            DsPrint.Tables["TableMST_NM"].Rows.Add(FrmINSocthda.CreateTableMST(DsPrint.Tables["TablePH"].DefaultView[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM").Rows[0].ItemArray);
                            ResetTableCt();
                        }

                        #endregion
                        Close();

                    }

                }
                #endregion
            }
        }
        /// <summary>
        /// Preview. A continuous report is built for the current voucher only. Otherwise View
        /// builds the preview and ht_tt stores the payment method for the voucher.
        /// </summary>
        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            #region CheckValid
            if (!CheckValid()) return;
            if (SmReport.Report.Checker.IsLicByUnit() && SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            #endregion
            #region Cau hinh so dong in
            so_dong_in = (int)txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            #endregion
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceLT(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                UpdateEmptyVonToDataPrint();
                GridSearch.V_Xem();
            }
            else
            {
                View();
                ht_tt();
            }
        }

        /// <summary>
        /// Builds the invoice preview from DsPrint with the same preparation as printing: e-invoice
        /// values, banner, totals and discount rows. It then restores DsPrint. The viewing flag
        /// makes repeated calls return at once until about two seconds after the preview opens.
        /// </summary>
        private void View()
        {
            if (viewing) return;
            viewing = true;
            txtHt_tt.Text = FrmINSocthda.hinhthuc_tt;
            // Without a selected report there is nothing to preview, so the flag is cleared right
            // away.
            if (GridSearch.XGReport.ActiveRecord == null)
            {
                viewing = false;
                return;
            }
            // Accounting slips preview from GetPhieuht data, with names copied from PhinInfo. The
            // flag is cleared immediately on this path.
            if (IsPhieuht())
            {
                string stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                GridSearch.DSource = StartUp.GetPhieuht(stt_rec);
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0],
                    "nguoi_mua_hang=gc02;ho_ten_thukho=gc03");


                UpdateEmptyVonToDataPrint();
                GridSearch.V_Xem();
                viewing = false;
            }
            else
            {
                #region update sl_in
                DataRowView drv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
                #region Phiên bản giải mã dữ liệu
                hddt();
                #endregion
                string nd51 = drv["nd51"].ToString();
                #region Cap nhat Table Ban Sao
                // In the preview, any earlier printed copy or a non-zero print count marks the
                // banner BẢN SAO. No per-pass rule applies.
                int so_lien = Convert.ToInt32(SmVoucherLib.StartUpTrans.GetSo_lien(GridSearch.XGReport.ActiveRecord as DataRecord,
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(DataContext as DataTable,
                    DsPrint.Tables[0].DefaultView[0].Row, "nguoi_mua_hang=gc02;ho_ten_thukho=gc03");
                int sl_in = Convert.ToInt32(DsPrint.Tables["TablePH"].DefaultView[0]["sl_in"]);
                if (sl_in >= 1)
                    DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";
                if (so_lien > 0)
                    DsPrint.Tables["TablePH"].DefaultView[0]["ban_sao"] = "BẢN SAO";

                #endregion
                // The original document count and the payment method are written to the first
                // visible header row before the template reads it.
                DsPrint.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.nValue;
                DsPrint.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
                string report_name = drv["report"].ToString().Trim().ToUpper();
                if (JalroTra.Sys.Data.ToBool(drv["is_gopvt"]))
                    FrmINSocthda.GopVt(DsPrint.Tables[0], DsPrint.Tables[1]);
                #endregion
                FixData(DsPrint);
                InsertRowCT(nd51);
                UpdateEmptyVonToDataPrint();
                GridSearch.V_Xem();
                // Restores DsPrint right after the preview, so the added discount rows do not stay
                // in the form's data.
                ResetTableCt();

                // A background thread waits two seconds, then clears the flag through the
                // dispatcher at idle priority, so the change happens on the UI thread after
                // pending input is processed.
                Thread th = new Thread(new ParameterizedThreadStart(x =>
                {
                    Thread.Sleep(2000);
                    this.Dispatcher.BeginInvoke(new Action(() => { viewing = false; }), DispatcherPriority.ApplicationIdle);
                }));
                th.Start();
            }
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// An empty copies box turns into 0 once focus has fully left the control.
        /// </summary>
        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtlien.IsFocusWithin)
            {
                if ((txtlien.Value).ToString() == "") txtlien.Value = 0;
            }
        }

        /// <summary>
        /// Same empty-to-0 rule for the original document count, which is also copied into the
        /// first visible header row when that column exists.
        /// </summary>
        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtctu0.IsFocusWithin)
            {
                if ((txtctu0.Value).ToString() == "") txtctu0.Value = 0;
                if (DsPrint.Tables["TablePH"].Columns.Contains("so_ct_goc"))
                    DsPrint.Tables["TablePH"].DefaultView[0]["so_ct_goc"] = txtctu0.nValue;
            }
        }

        /// <summary>
        /// Exports the current voucher to PDF. Continuous reports are built through table1.
        /// Otherwise the same preparation as printing runs, with discount rows added. DsPrint is
        /// not restored afterwards.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            #region CheckValid
            if (!CheckValid()) return;
            if (SmReport.Report.Checker.IsLicByUnit() && SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Nothing is exported when no header row is visible.
            if (DsPrint.Tables[0].DefaultView.Count <= 0)
                return;
            #endregion
            #region Cau hinh so dong in
            string file_name;
            so_dong_in = (int)txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            #endregion

            #region Fix data, Get file name, Show
            // The file name is taken from the first visible header row before the data is
            // reshaped.
            file_name = SmVoucherLib.StartUpTrans.GetFileNameExportWithSignature(DsPrint.Tables[0].DefaultView[0]);
            IntPtr hwndOwner = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            if (GridSearch.IsSelectedInlt)
                LoadDsSourceLT(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
            else
            {
                hddt();
                FixData(DsPrint);
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(DataContext as DataTable,
                    DsPrint.Tables[0].DefaultView[0].Row, "nguoi_mua_hang=gc02;ho_ten_thukho=gc03");
                // "0" is passed as the nd51 argument, which InsertRowCT does not read.
                InsertRowCT("0");
            }
            UpdateEmptyVonToDataPrint();
            GridSearch.V_XuatPdf(file_name, hwndOwner);
            #endregion
        }

        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            ExportPDT_LT();
        }
      
        /// <summary>
        /// Exports every voucher in DsTrans to its own PDF in a folder the user picks. Each voucher
        /// gets a freshly built one-voucher data set, unless the report is continuous, in which
        /// case table1 is loaded for that voucher. The form closes at the end whether or not
        /// anything was exported.
        /// </summary>
        public void ExportPDT_LT()
        {
            if (!CheckValid()) return;

            bool xoa = false;
            string folder = "";

            #region DsPrint
            // DsPrint is replaced by a copy of the whole transaction set. The per-voucher sets
            // below are built from DsTrans itself.
            DsPrint = SmVoucherLib.StartUpTrans.DsTrans.Copy();
            DsPrint.Tables[0].TableName = "TablePH";
            DsPrint.Tables[1].TableName = "TableCT";
            #endregion
            if (!SmReport.Report.Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            #region Cau hinh so dong in
            so_dong_in = (int)txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            #endregion
            DataRowView drv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            string mauTuIn = drv["mau_tu_in"].ToString();

            #region Xac nhan chon ky bien ban lien tiep
            bool flag = false;
            #region Duyệt trạng thái, kiểm tra có phải hóa đơn nháp hay không
            // Same login rule as continuous printing: a voucher from the second row onward whose
            // tinh_trang_hddt is not "0" requires a login for an ND51 self-print template.
            for (int i = 1; i < DsPrint.Tables[0].Rows.Count; i++)
            {
                if (DsPrint.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0"))
                    continue;
                else
                {
                    flag = true;
                    break;
                }
            }
            #endregion
            if (flag)
            {
                string nd51 = drv["nd51"].ToString();
                if (mauTuIn == "1" && nd51 == "1")
                {
                    FrmLogin frmlogin = new FrmLogin();
                    frmlogin.ShowDialog();
                    if (!frmlogin.IsLogined) return;
                }
            }
            #endregion
            #region not phieu ht
            // Under invoice management, self-print templates cannot be exported continuously.
            if (StartUp.IsQLHD && mauTuIn == "1")
            {
                JalroTra.ExMessageBox.Show(3952, "Có chứng từ thuộc mẫu hóa đơn tự in, không xuất PDF liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            #endregion

            IntPtr hwndOwner = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            #region In Liên tục nhiều chứng từ
            {
                if (JalroTra.Sys.Option.M_IN_HOI_CK != "1" || JalroTra.ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.Yes)
                {
                    #region Show FolderBrowserDialog
                    // Cancelling the folder dialog exports nothing. xoa then stays false, so no
                    // prompt to open the folder follows.
                    using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        dialog.RootFolder = Environment.SpecialFolder.MyComputer;
                        System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo,
                                DsPrint.Tables[0], "nguoi_mua_hang=gc02;ho_ten_thukho=gc03");
                            folder = dialog.SelectedPath;

                            // Skipped vouchers: status "3", and e-invoice vouchers (sd_hddt_yn not
                            // "0") whose unit differs from the first row of DmdvcsInfo.
                            for (int i = 1; i < DsPrint.Tables[0].Rows.Count; i++)
                            {
                                if ((DsPrint.Tables[0].Rows[i]["status"].ToString() == "3")
                                    || ((!DsPrint.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0")) &&
                                       (!JalroTra.StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim().Equals(DsPrint.Tables[0].Rows[i]["ma_dvcs"].ToString().Trim())))) continue;
                                {
                                    // The key and the file name come from the header's default
                                    // view at index i, while the header row copied below comes
                                    // from Rows[i].
                                    string stt_rec = DsPrint.Tables[0].DefaultView[i].Row["stt_rec"].ToString();
                                    string file_name = SmVoucherLib.StartUpTrans.GetFileNameExportWithSignature(DsPrint.Tables[0].DefaultView[i]);
                                    if (GridSearch.IsSelectedInlt)
                                    {
                                        LoadDsSourceLT(stt_rec);
                                        UpdateEmptyVonToDataPrint();
                                        GridSearch.V_XuatPdf_LT(folder, file_name, hwndOwner);
                                    }
                                    else
                                    {
                                        // Builds a one-voucher set with the table names and extra
                                        // columns that btnin_lt_Click adds to DsPrint.
                                        DataSet ds = new DataSet();
                                        DataTable ph = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Clone();
                                        DataRow ph_row = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[i];
                                        ph.Rows.Add(ph_row.ItemArray);
                                        ph.TableName = "TablePH";

                                        // The detail rows are taken through DsTrans's own default
                                        // view. Its row filter stays set to the last exported
                                        // voucher after the loop.
                                        DataView dv = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView;
                                        dv.RowFilter = "stt_rec= '" + stt_rec + "'";
                                        DataTable ct = dv.ToTable();
                                        ct.TableName = "TableCT";

                                        #region columns add
                                        DataColumn newcolslien = new DataColumn("so_lien", typeof(int));
                                        newcolslien.DefaultValue = 1;
                                        ph.Columns.Add(newcolslien);
                                        newcolslien = new DataColumn("so_ct_goc", typeof(int));
                                        newcolslien.DefaultValue = 0;
                                        ph.Columns.Add(newcolslien);
                                        newcolslien = new DataColumn("ban_sao", typeof(string));
                                        newcolslien.DefaultValue = "";
                                        ph.Columns.Add(newcolslien);
                                        #endregion
                                        #region tag
                                        DataColumn newcol = new DataColumn("tag", typeof(int));
                                        newcol.DefaultValue = 0;
                                        ct.Columns.Add(newcol);
                                        newcol = new DataColumn("stt", typeof(string));
                                        newcol.DefaultValue = "";
                                        ct.Columns.Add(newcol);
                                        #endregion
                                        ph.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                        ct.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                        ct.DefaultView.Sort = "stt_rec0";
                                        ds.Tables.Add(ph);

                                        // Lines are numbered from 1 in table order. InsertRowCT2
                                        // renumbers them after it adds discount rows.
                                        for (int k = 0; k < ct.Rows.Count; k++)
                                        {
                                            if (ct.Columns.Contains("stt"))
                                            {
                                                ct.Rows[k]["stt"] = k + 1;
                                            }
                                        }

                                        ct.AcceptChanges();
                                        ds.Tables.Add(ct);

                                        ds.Tables.Add(StartUp.GetDmnt());

                                        ds.Tables.Add(CreateTableInfo());
                                        ds.Tables.Add(CreateTableMST(JalroTra.Sys.Option.M_MA_THUE, "TableMST_NB"));
                                        ds.Tables.Add(CreateTableMST(ds.Tables["TablePH"].Rows[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM"));
                                        // CreateFormatMoney runs on this set once all its tables
                                        // are present.
                                        StartUp.CreateFormatMoney(ds);

                                        // Accounting slips replace the whole set with GetPhieuht
                                        // data for this voucher, with names from PhinInfo.
                                        if (IsPhieuht())
                                        {
                                            ds = StartUp.GetPhieuht(stt_rec);
                                            
                                            SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo,
                                                    ds.Tables[0], "nguoi_mua_hang=gc02;ho_ten_thukho=gc03");
                                        }
                                        else
                                        {
                                            #region Gộp record giống nhau
                                            string report_name = drv["report"].ToString().Trim().ToUpper();
                                            if (JalroTra.Sys.Data.ToBool(drv["is_gopvt"]))
                                                FrmINSocthda.GopVt(ds.Tables[0], ds.Tables[1]);
                                            #endregion
                                        }

                                        #region Fix dữ liệu
                                        // Same total and line adjustments as btnin_lt_Click,
                                        // applied to this voucher's set.
                                        foreach (DataRow r in ds.Tables[0].Rows)
                                        {
                                            if (r["ten_kh_thue"].ToString() != "")
                                                r["ten_kh"] = r["ten_kh_thue"];
                                            r["t_tien_nt2"] = r["t_tien_sau_ck_nt"] = r["t_th_sau_ck_kem_km_nt"];
                                            r["t_tien2"] = r["t_tien_sau_ck"] = r["t_th_sau_ck_kem_km"];
                                            r["t_thue_nt"] = r["t_thue_kem_km_nt"];
                                            r["t_thue"] = r["t_thue_kem_km"];
                                            r["t_tt_nt"] = r["t_tt_kem_km_nt"];
                                            r["t_tt"] = r["t_tt_kem_km"];
                                        }

                                        foreach (DataRow r in ds.Tables[1].AsEnumerable())
                                        {
                                            r["dvt_qd"] = r["dvt_qd"];
                                            r["sl_qd"] = r["so_luong"];
                                            r["gia_qd_nt"] = r["gia_nt"];
                                            r["gia_qd"] = r["gia"];
                                            r["gia_qd_nt2"] = r["gia_nt2"];
                                            r["gia_qd2"] = r["gia2"];

                                            string km_ck = r["km_ck"].ToString().Trim();
                                            if ((km_ck != "") && (km_ck != "0"))
                                            {
                                                DataRow km = StartUp.GetKm(km_ck);
                                                if (km != null)
                                                {
                                                    string ten_km_in = km["ten_km_in"].ToString().Trim();
                                                    string ten_km_in2 = km["ten_km_in2"].ToString().Trim();
                                                    if (ten_km_in != "")
                                                        r["ten_vt"] = r["ten_vt"].ToString().Trim() + " - " + ten_km_in;
                                                    if (ten_km_in2 != "")
                                                        r["ten_vt2"] = r["ten_vt2"].ToString().Trim() + " - " + ten_km_in2;
                                                }
                                            }
                                        }
                                        FrmINSocthda.UpdateEmptyTaxCode(ds);
                                        FrmINSocthda.GopDong90(ds);
                                        FrmINSocthda.CalTax(ds.Tables[0], ds.Tables[1]);
                                        // The tax code, line merging and tax steps run before
                                        // FixData, and FixData runs before InsertRowCT2, so
                                        // discount rows are derived from the final line figures.
                                        FixData(ds);
                                        #endregion

                                        // Adds the discount rows, renumbers the lines and binds
                                        // the set to the grid.
                                        ds = InsertRowCT2(ds, mauTuIn);

                                        GridSearch.DSource = ds;
                                        UpdateEmptyVonToDataPrint();
                                        GridSearch.V_XuatPdf_LT(folder, file_name, hwndOwner);
                                    }
                                }

                            }
                            // Set only after a folder was chosen and the loop finished. It
                            // triggers the prompt to open the folder.
                            xoa = true;
                        }
                    }
                    #endregion
                }
            }
            if (xoa)
            {
                if (JalroTra.ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.Yes)
                    Process.Start(folder);
            }
            Close();
            #endregion
        }

        /// <summary>
        /// Moves the caret to the start when focus leaves, so the start of a long payment-method
        /// text stays visible.
        /// </summary>
        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtHt_tt.SelectionStart = 0;
        }

        /// <summary>
        /// Keeps the first visible header row's ht_tt in step with the text box.
        /// </summary>
        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            DsPrint.Tables[0].DefaultView[0]["ht_tt"] = txtHt_tt.Text;
        }

        #region Phiên bản giải mã dữ liệu

        /// <summary>
        /// For e-invoice printing, the first visible header row takes its template, series and
        /// number from the electronic-invoice columns. Each one is copied only when non-blank, so a
        /// missing electronic value keeps the paper value. It runs only when the active report is
        /// not is_hddt, M_SD_HDDT is "1" and the row's sd_hddt_yn is not "0".
        /// </summary>
        private void hddt()
        {
            DataRowView drv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            if (!drv["is_hddt"].ToString().Equals("1") && JalroTra.Sys.Option.M_SD_HDDT.Equals("1")
                                                      && !DsPrint.Tables["TablePH"].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
            {
                // One e-invoice template value fills both kh_mau_hd and mau_hd.
                if (DsPrint.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString().Trim() != string.Empty)
                {
                    DsPrint.Tables["TablePH"].DefaultView[0]["kh_mau_hd"] =
                        DsPrint.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();
                    DsPrint.Tables["TablePH"].DefaultView[0]["mau_hd"] =
                        DsPrint.Tables["TablePH"].DefaultView[0]["mau_hddt"].ToString();
                }
                if (DsPrint.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString().Trim() != string.Empty)
                    DsPrint.Tables["TablePH"].DefaultView[0]["so_seri"] =
                        DsPrint.Tables["TablePH"].DefaultView[0]["so_seri_hddt"].ToString();
                if (DsPrint.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty)
                    DsPrint.Tables["TablePH"].DefaultView[0]["so_ct"] =
                        DsPrint.Tables["TablePH"].DefaultView[0]["so_ct_hddt"].ToString();
            }
        }
        /// <summary>
        /// Stores the payment method text in the phin table for the current voucher, through a
        /// parameterized UPDATE.
        /// </summary>
        private void ht_tt()
        {
            SqlCommand cmd_upd_ht_tt = new SqlCommand("update phin set ht_tt= @ht_tt where stt_rec=@stt_rec");
            cmd_upd_ht_tt.Parameters.Add("@ht_tt", System.Data.SqlDbType.NVarChar).Value = txtHt_tt.Text;
            cmd_upd_ht_tt.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            JalroTra.Sql.ExcuteNonQuery(cmd_upd_ht_tt);
        }
        #endregion

        /// <summary>
        /// Parses the text of obj, or the default's text when obj is null. On text that does not
        /// parse, decimal.TryParse leaves 0 in the result, and so does a DBNull from Compute.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal i = defaultvalue; decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out i); return i;
        }
        /// <summary>
        /// Adds discount rows for one voucher to a flat table such as table1. It uses the same two
        /// modes and tax groups as InsertRowCT, but each new row also carries the group id, the
        /// next stt and copies of the voucher's header totals and tax-code columns, because every
        /// row of a flat table is printed with its header fields. Rows of the same voucher get
        /// consecutive stt values after the given stt.
        /// </summary>
        private void InsertRowCT3(DataTable dt, string stt_rec, int id_grp, int stt, string nd51)
        {
            // The voucher's first row supplies the header values. The voucher must have at least
            // one row in dt, or indexing [0] throws.
            DataRow drow = dt.Select("stt_rec = '" + stt_rec + "'")[0];
            decimal t_ck = ParseDecimal(drow["t_ck"], 0);
            decimal t_ck_nt = ParseDecimal(drow["t_ck_nt"], 0);

            if (StartUp.M_TEMP_SUM_KM == "1" && dt.Columns.Contains("t_ck_kem_km"))
                decimal.TryParse(drow["t_ck_kem_km"].ToString().Trim(), out t_ck);
            if (StartUp.M_TEMP_SUM_KM == "1" && dt.Columns.Contains("t_ck_kem_km_nt"))
                decimal.TryParse(drow["t_ck_kem_km_nt"].ToString().Trim(), out t_ck_nt);
            string M_THEM_CK_HDDT = JalroTra.StartupBase.SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim();
            if (M_THEM_CK_HDDT == "1" || (StartUp.M_MUTI_TAX_HDDT == "0" && M_THEM_CK_HDDT == "2"))
            {
                if (t_ck != 0 || t_ck_nt != 0)
                {
                    DataRow row1 = dt.NewRow();
                    row1["id_grp"] = id_grp;
                    // Pre-increment, so with stt 7 the first discount row gets 8 and the next one
                    // 9.
                    row1["stt"] = ++stt;
                    row1["stt_rec"] = stt_rec;
                    row1["stt_rec0"] = -1;
                    if (M_TEN_CK == "1" && drow["gc_thue"].ToString().Trim() != "")
                        row1["ten_vt"] = drow["gc_thue"].ToString().Trim();
                    else
                        row1["ten_vt"] = "Chiết khấu";

                    row1["ten_vt2"] = "Discount";
                    row1["tien2"] = t_ck;
                    row1["tien_nt2"] = t_ck_nt;
                    if (StartUp.M_MUTI_TAX_HDDT == "0" && M_THEM_CK_HDDT == "2")
                    {
                        row1["ma_thue_i"] = drow["ma_thue"].ToString().Trim();
                        row1["thue_suati"] = drow["thue_suat"].ToString().Trim();
                        decimal suat = Convert.ToDecimal(drow["thue_suat"].ToString().Trim());

                        row1["thue"] = LorlaNor.SysFunc.Round(t_ck * suat / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(t_ck_nt * suat / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                    }
                    // Header totals and tax-code columns are copied so the discount row prints the
                    // same header as the voucher's other rows.
                    row1["t_tien2"] = drow["t_tien2"];
                    row1["t_tien_nt2"] = drow["t_tien_nt2"];
                    row1["t_thue"] = drow["t_thue"];
                    row1["t_thue_nt"] = drow["t_thue_nt"];
                    row1["t_tt"] = drow["t_tt"];
                    row1["t_tt_nt"] = drow["t_tt_nt"];
                    row1["t_tien_sau_ck"] = drow["t_tien_sau_ck"];
                    row1["t_tien_sau_ck_nt"] = drow["t_tien_sau_ck_nt"];
                    row1["ma_thuefree"] = drow["ma_thuefree"];
                    row1["ma_thue0"] = drow["ma_thue0"];
                    row1["ma_thue5"] = drow["ma_thue5"];
                    row1["ma_thue10"] = drow["ma_thue10"];
                    dt.Rows.Add(row1);
                }
            }
            else if (StartUp.M_MUTI_TAX_HDDT == "1" && M_THEM_CK_HDDT == "2")
            {
                var dsthue0 = dt
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 0
                                && x["ma_thue_i"].ToString().Trim() != "KT" && x["ma_thue_i"].ToString().Trim() != "TH"
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthue5 = dt
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 5
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthue8 = dt
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 8
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthue10 = dt
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 10
                                && x["stt_rec"].ToString().Trim() == stt_rec);
                //hàng ẩn
                var dsknThue = dt
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 0
                                && x["ma_thue_i"].ToString().Trim() == "KT" && x["stt_rec"].ToString().Trim() == stt_rec);
                var dsthueTH = dt
                    .Select()
                    .Where(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]) == 0
                                && x["ma_thue_i"].ToString().Trim() == "TH" && x["stt_rec"].ToString().Trim() == stt_rec);
                //thuế suất
                if (dsthue0.Count() > 0)
                {
                    // ParseDecimal turns the DBNull that Compute returns for no matching rows into
                    // 0. Like InsertRowCT2, this rate-0 sum excludes only KT.
                    decimal ck_thue0 = ParseDecimal(dt.Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i <> 'KT' and stt_rec = '" + stt_rec + "'"), 0);
                    decimal ck_thue0_nt = ParseDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i <> 'KT' and stt_rec = '" + stt_rec + "'"), 0);
                    if (ck_thue0 != 0 || ck_thue0_nt != 0)
                    {

                        DataRow row1 = dt.NewRow();
                        row1["id_grp"] = id_grp;
                        row1["stt"] = ++stt;
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;

                        if (M_TEN_CK == "1" && drow["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = drow["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue0;
                        row1["tien_nt2"] = ck_thue0_nt;
                        row1["thue_suati"] = 0;
                        row1["ma_thue_i"] = "00";
                        row1["thue"] = 0;
                        row1["thue_nt"] = 0;
                        row1["t_tien2"] = drow["t_tien2"];
                        row1["t_tien_nt2"] = drow["t_tien_nt2"];
                        row1["t_thue"] = drow["t_thue"];
                        row1["t_thue_nt"] = drow["t_thue_nt"];
                        row1["t_tt"] = drow["t_tt"];
                        row1["t_tt_nt"] = drow["t_tt_nt"];
                        row1["t_tien_sau_ck"] = drow["t_tien_sau_ck"];
                        row1["t_tien_sau_ck_nt"] = drow["t_tien_sau_ck_nt"];
                        row1["ma_thuefree"] = drow["ma_thuefree"];
                        row1["ma_thue0"] = drow["ma_thue0"];
                        row1["ma_thue5"] = drow["ma_thue5"];
                        row1["ma_thue10"] = drow["ma_thue10"];
                        dt.Rows.Add(row1);
                    }
                }

                if (dsthue5.Count() > 0)
                {
                    decimal ck_thue5 = ParseDecimal(dt.Compute("Sum(ck)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"), 0);
                    decimal ck_thue5_nt = ParseDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 5 and stt_rec = '" + stt_rec + "'"), 0);
                    if (ck_thue5 != 0 || ck_thue5_nt != 0)
                    {
                        DataRow row1 = dt.NewRow();
                        row1["id_grp"] = id_grp;
                        row1["stt"] = ++stt;
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;

                        if (M_TEN_CK == "1" && drow["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = drow["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";

                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue5;
                        row1["tien_nt2"] = ck_thue5_nt;
                        row1["thue_suati"] = 5;
                        row1["ma_thue_i"] = "05";
                        row1["thue"] = LorlaNor.SysFunc.Round(ck_thue5 * 5 / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(ck_thue5_nt * 5 / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                        row1["t_tien2"] = drow["t_tien2"];
                        row1["t_tien_nt2"] = drow["t_tien_nt2"];
                        row1["t_thue"] = drow["t_thue"];
                        row1["t_thue_nt"] = drow["t_thue_nt"];
                        row1["t_tt"] = drow["t_tt"];
                        row1["t_tt_nt"] = drow["t_tt_nt"];
                        row1["t_tien_sau_ck"] = drow["t_tien_sau_ck"];
                        row1["t_tien_sau_ck_nt"] = drow["t_tien_sau_ck_nt"];
                        row1["ma_thuefree"] = drow["ma_thuefree"];
                        row1["ma_thue0"] = drow["ma_thue0"];
                        row1["ma_thue5"] = drow["ma_thue5"];
                        row1["ma_thue10"] = drow["ma_thue10"];
                        dt.Rows.Add(row1);
                    }
                }

                if (dsthue8.Count() > 0)
                {
                    decimal ck_thue8 = ParseDecimal(dt.Compute("Sum(ck)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"), 0);
                    decimal ck_thue8_nt = ParseDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 8 and stt_rec = '" + stt_rec + "'"), 0);
                    if (ck_thue8 != 0 || ck_thue8_nt != 0)
                    {
                        DataRow row1 = dt.NewRow();
                        row1["id_grp"] = id_grp;
                        row1["stt"] = ++stt;
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;

                        if (M_TEN_CK == "1" && drow["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = drow["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";

                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue8;
                        row1["tien_nt2"] = ck_thue8_nt;
                        row1["thue_suati"] = 8;
                        row1["ma_thue_i"] = "08";
                        row1["thue"] = LorlaNor.SysFunc.Round(ck_thue8 * 8 / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(ck_thue8_nt * 8 / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                        row1["t_tien2"] = drow["t_tien2"];
                        row1["t_tien_nt2"] = drow["t_tien_nt2"];
                        row1["t_thue"] = drow["t_thue"];
                        row1["t_thue_nt"] = drow["t_thue_nt"];
                        row1["t_tt"] = drow["t_tt"];
                        row1["t_tt_nt"] = drow["t_tt_nt"];
                        row1["t_tien_sau_ck"] = drow["t_tien_sau_ck"];
                        row1["t_tien_sau_ck_nt"] = drow["t_tien_sau_ck_nt"];
                        row1["ma_thuefree"] = drow["ma_thuefree"];
                        row1["ma_thue0"] = drow["ma_thue0"];
                        row1["ma_thue5"] = drow["ma_thue5"];
                        row1["ma_thue10"] = drow["ma_thue10"];
                        dt.Rows.Add(row1);
                    }
                }

                if (dsthue10.Count() > 0)
                {
                    decimal ck_thue10 = ParseDecimal(dt.Compute("Sum(ck)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"), 0);
                    decimal ck_thue10_nt = ParseDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 10 and stt_rec = '" + stt_rec + "'"), 0);
                    if (ck_thue10 != 0 || ck_thue10_nt != 0)
                    {
                        DataRow row1 = dt.NewRow();
                        row1["id_grp"] = id_grp;
                        row1["stt"] = ++stt;
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;

                        if (M_TEN_CK == "1" && drow["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = drow["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";

                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thue10;
                        row1["tien_nt2"] = ck_thue10_nt;
                        row1["thue_suati"] = 10;
                        row1["ma_thue_i"] = "10";
                        row1["thue"] = LorlaNor.SysFunc.Round(ck_thue10 * 10 / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                        row1["thue_nt"] = LorlaNor.SysFunc.Round(ck_thue10_nt * 10 / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                        row1["t_tien2"] = drow["t_tien2"];
                        row1["t_tien_nt2"] = drow["t_tien_nt2"];
                        row1["t_thue"] = drow["t_thue"];
                        row1["t_thue_nt"] = drow["t_thue_nt"];
                        row1["t_tt"] = drow["t_tt"];
                        row1["t_tt_nt"] = drow["t_tt_nt"];
                        row1["t_tien_sau_ck"] = drow["t_tien_sau_ck"];
                        row1["t_tien_sau_ck_nt"] = drow["t_tien_sau_ck_nt"];
                        row1["ma_thuefree"] = drow["ma_thuefree"];
                        row1["ma_thue0"] = drow["ma_thue0"];
                        row1["ma_thue5"] = drow["ma_thue5"];
                        row1["ma_thue10"] = drow["ma_thue10"];
                        dt.Rows.Add(row1);
                    }
                }

                if (dsknThue.Count() > 0)
                {
                    decimal ck_knThue = ParseDecimal(dt.Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"), 0);
                    decimal ck_knThue_nt = ParseDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'KT' and stt_rec = '" + stt_rec + "'"), 0);
                    if (ck_knThue != 0 || ck_knThue_nt != 0)
                    {

                        DataRow row1 = dt.NewRow();
                        row1["id_grp"] = id_grp;
                        row1["stt"] = ++stt;
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && drow["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = drow["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_knThue;
                        row1["tien_nt2"] = ck_knThue_nt;
                        row1["thue_suati"] = 0;
                        row1["ma_thue_i"] = "KT";
                        row1["thue"] = 0;
                        row1["thue_nt"] = 0;
                        row1["t_tien2"] = drow["t_tien2"];
                        row1["t_tien_nt2"] = drow["t_tien_nt2"];
                        row1["t_thue"] = drow["t_thue"];
                        row1["t_thue_nt"] = drow["t_thue_nt"];
                        row1["t_tt"] = drow["t_tt"];
                        row1["t_tt_nt"] = drow["t_tt_nt"];
                        row1["t_tien_sau_ck"] = drow["t_tien_sau_ck"];
                        row1["t_tien_sau_ck_nt"] = drow["t_tien_sau_ck_nt"];
                        row1["ma_thuefree"] = drow["ma_thuefree"];
                        row1["ma_thue0"] = drow["ma_thue0"];
                        row1["ma_thue5"] = drow["ma_thue5"];
                        row1["ma_thue10"] = drow["ma_thue10"];
                        dt.Rows.Add(row1);
                    }
                }

                if (dsthueTH.Count() > 0)
                {
                    decimal ck_thueTH = ParseDecimal(dt.Compute("Sum(ck)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"), 0);
                    decimal ck_thueTH_nt = ParseDecimal(dt.Compute("Sum(ck_nt)", "thue_suati = 0 and ma_thue_i = 'TH' and stt_rec = '" + stt_rec + "'"), 0);
                    if (ck_thueTH != 0 || ck_thueTH_nt != 0)
                    {

                        DataRow row1 = dt.NewRow();
                        row1["id_grp"] = id_grp;
                        row1["stt"] = ++stt;
                        row1["stt_rec"] = stt_rec;
                        row1["stt_rec0"] = -1;
                        if (M_TEN_CK == "1" && drow["gc_thue"].ToString().Trim() != "")
                            row1["ten_vt"] = drow["gc_thue"].ToString().Trim();
                        else
                            row1["ten_vt"] = "(Chiết khấu)";
                        row1["ten_vt2"] = "Discount";
                        row1["tien2"] = ck_thueTH;
                        row1["tien_nt2"] = ck_thueTH_nt;
                        row1["thue_suati"] = 0;
                        row1["ma_thue_i"] = "TH";
                        row1["thue"] = 0;
                        row1["thue_nt"] = 0;
                        row1["t_tien2"] = drow["t_tien2"];
                        row1["t_tien_nt2"] = drow["t_tien_nt2"];
                        row1["t_thue"] = drow["t_thue"];
                        row1["t_thue_nt"] = drow["t_thue_nt"];
                        row1["t_tt"] = drow["t_tt"];
                        row1["t_tt_nt"] = drow["t_tt_nt"];
                        row1["t_tien_sau_ck"] = drow["t_tien_sau_ck"];
                        row1["t_tien_sau_ck_nt"] = drow["t_tien_sau_ck_nt"];
                        row1["ma_thuefree"] = drow["ma_thuefree"];
                        row1["ma_thue0"] = drow["ma_thue0"];
                        row1["ma_thue5"] = drow["ma_thue5"];
                        row1["ma_thue10"] = drow["ma_thue10"];
                        dt.Rows.Add(row1);
                    }
                }

            }
            // Commits the added rows of the table.
            dt.AcceptChanges();
        }

        /// <summary>
        /// Flat-table version of hddt. Every table1 row whose sd_hddt_yn is not "0" takes its
        /// non-blank electronic template, series and number. It returns when the data source has no
        /// table1.
        /// </summary>
        private void hddtLT()
        {
            DataRowView drv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            DataTable dt = null;
            if (GridSearch.DSource.Tables.Contains("table1"))
                dt = GridSearch.DSource.Tables["table1"];
            if (dt == null) return;
            if (!drv["is_hddt"].ToString().Equals("1") && JalroTra.Sys.Option.M_SD_HDDT.Equals("1"))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (!dr["sd_hddt_yn"].ToString().Trim().Equals("0"))
                    {
                        if (dr["mau_hddt"].ToString().Trim() != string.Empty)
                        {
                            dr["kh_mau_hd"] = dr["mau_hddt"].ToString();
                            dr["mau_hd"] = dr["mau_hddt"].ToString();
                        }
                        if (dr["so_seri_hddt"].ToString().Trim() != string.Empty)
                            dr["so_seri"] = dr["so_seri_hddt"].ToString();
                        if (dr["so_ct_hddt"].ToString().Trim() != string.Empty)
                            dr["so_ct"] = dr["so_ct_hddt"].ToString();
                    }
                }

            }


        }

        /// <summary>
        /// Continuous preview over every voucher of DsTrans, regardless of which report type is
        /// selected.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!CheckValid()) return;
            if (!SmReport.Report.Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            #region Cấu hình số dòng in
            so_dong_in = (int)txtso_dong.nValue;

            #endregion
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);

            LoadDsSourceLT(StartUp.GetSttList(SmVoucherLib.StartUpTrans.DsTrans));
            UpdateEmptyVonToDataPrint();
            GridSearch.V_XemLT(SmVoucherLib.StartUpTrans.Ma_ct);
        }

        /// <summary>
        /// Same header and line adjustments as the continuous print path, applied to the flat
        /// table1, followed by tax calculation on that table.
        /// </summary>
        private void UpdateDataXemLT(DataSet ds)
        {
            DataTable dt = ds.Tables["table1"];

            #region Update Data
            foreach (DataRow r in dt.Rows)
            {
                if (r["ten_kh_thue"].ToString() != "")
                    r["ten_kh"] = r["ten_kh_thue"];
                r["t_tien_nt2"] = r["t_tien_sau_ck_nt"] = r["t_th_sau_ck_kem_km_nt"];
                r["t_tien2"] = r["t_tien_sau_ck"] = r["t_th_sau_ck_kem_km"];
                r["t_thue_nt"] = r["t_thue_kem_km_nt"];
                r["t_thue"] = r["t_thue_kem_km"];
                r["t_tt_nt"] = r["t_tt_kem_km_nt"];
                r["t_tt"] = r["t_tt_kem_km"];
            }

            // Conversion columns are set back to base quantity and prices. Unlike the other paths,
            // this does not touch dvt_qd and does not call the stored procedure.
            foreach (DataRow r in dt.Rows)
            {
                r["sl_qd"] = r["so_luong"];
                r["gia_qd_nt"] = r["gia_nt"];
                r["gia_qd"] = r["gia"];
                r["gia_qd_nt2"] = r["gia_nt2"];
                r["gia_qd2"] = r["gia2"];
                string km_ck = r["km_ck"].ToString().Trim();
                if ((km_ck != "") && (km_ck != "0"))
                {
                    DataRow km = StartUp.GetKm(km_ck);
                    if (km != null)
                    {
                        string ten_km_in = km["ten_km_in"].ToString().Trim();
                        string ten_km_in2 = km["ten_km_in2"].ToString().Trim();
                        if (ten_km_in != "")
                            r["ten_vt"] = r["ten_vt"].ToString().Trim() + " - " + ten_km_in;
                        if (ten_km_in2 != "")
                            r["ten_vt2"] = r["ten_vt2"].ToString().Trim() + " - " + ten_km_in2;
                    }
                }
            }
            #endregion
            FrmINSocthda.CalTax2(dt);
        }
        /// <summary>
        /// Builds the continuous-report data for the given voucher list and binds it to the grid.
        /// Accounting slips take GetDsSourceHTLT data. Otherwise table1 is loaded, given e-invoice
        /// values and recomputed totals, extended with discount rows per line group, numbered,
        /// padded and filled with print-info names. The steps must run in this order, because each
        /// one reads what the previous wrote.
        /// </summary>
        private void LoadDsSourceLT(string sttlist)
        {
            DataRowView drv = ((DataRecord)GridSearch.XGReport.ActiveRecord).DataItem as DataRowView;
            if (IsPhieuht())
            {
                GridSearch.DSource = StartUp.GetDsSourceHTLT(SmVoucherLib.StartUpTrans.DsTrans, sttlist);
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"],
                    "nguoi_mua_hang=gc02;ho_ten_thukho=gc03", true);
                return;
            }
            var mauTuIn = drv["mau_tu_in"].ToString();
            // The current data source is passed in to build the new one, so its tables are
            // replaced by the continuous source.
            GridSearch.DSource = StartUp.GetDsSourceLT(GridSearch.DSource, sttlist);
            DataTable dt = GridSearch.DSource.Tables["table1"];
            #region Phiên bản giải mã
            hddtLT();
            #endregion
            UpdateDataXemLT(GridSearch.DSource);
            #region giải mã dữ liệu cho report mới
            FixDataLT(GridSearch.DSource, "table1");
            #endregion

            // One entry per id_grp, with the largest stt_rec, stt and id_grp in that group. stt is
            // the last line number, after which the discount rows continue.
            var r_cts = (from x in dt.AsEnumerable()
                         group x by x["id_grp"]
                         into g
                         select new
                         {
                             stt_rec = g.Max(x => x["stt_rec"]).ToString(),
                             stt = Convert.ToInt32(g.Max(k => k["stt"])),
                             id_grp = Convert.ToInt32(g.Max(k => k["id_grp"]))
                         });
            // GroupBy reads the whole table when the loop starts, so rows InsertRowCT3 adds inside
            // the loop are not grouped again.
            foreach (var r in r_cts)
                InsertRowCT3(dt, r.stt_rec, r.id_grp, r.stt, mauTuIn);

            // The header table is Table when the source has one, and TablePH otherwise.
            string f_header_table = "";
            if (GridSearch.DSource.Tables.Contains("Table"))
                f_header_table = "Table";
            else f_header_table = "TablePH";
            // table1 rows matching the transaction header view's filter receive the original
            // document count.
            var tPhs = GridSearch.DSource.Tables["table1"].Select(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter);
            if (GridSearch.DSource.Tables["table1"].Columns.Contains("so_ct_goc"))
            {
                foreach (DataRow r in tPhs) r["so_ct_goc"] = txtctu0.nValue;
            }
            if (GridSearch.DSource.Tables[f_header_table].Columns.Contains("so_ct_goc"))
            {
                GridSearch.DSource.Tables[f_header_table].DefaultView.RowFilter = GridSearch.DSource.Tables[f_header_table].DefaultView.RowFilter;
                GridSearch.DSource.Tables[f_header_table].DefaultView[0]["so_ct_goc"] = txtctu0.nValue;
            }

            // Renumbers table1 by voucher and sorts it for printing.
            SortData(GridSearch.DSource, true);
            // Pads each voucher in table1 to so_dong_in lines.
            GridSearch.InsertSubRowLT(SmVoucherLib.StartUpTrans.Ma_ct, GridSearch.DSource.Tables.IndexOf("table1"), so_dong_in);

            // Copies buyer and storekeeper names from PhinInfo into the table1 rows.
            SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"],
                    "nguoi_mua_hang=gc02;ho_ten_thukho=gc03", true);
        }
        /// <summary>
        /// Renumbers detail rows from 1 within each voucher. The order is ordinary lines first,
        /// then discount rows (stt_rec0 -1), then lines with ma_loai "90", each group ordered by
        /// stt_rec0 as text. The sort key is stt_rec plus _1, _2 or _3 plus stt_rec0; example: keys
        /// A_1_10, A_1_20 and A_2_-1 get stt 1, 2 and 3. stt_rec0 999 rows are left out and keep
        /// their values.
        /// </summary>
        private void SortData(DataSet ds, bool isviewlt)
        {
            string tbname = "TableCT";
            if (isviewlt) tbname = "table1";
            // The helper columns are added when missing, so the method also works on tables that
            // never had them.
            if (!ds.Tables[tbname].Columns.Contains("stt"))
                ds.Tables[tbname].Columns.Add(new DataColumn("stt", typeof(string)));
            if (!ds.Tables[tbname].Columns.Contains("stt_rec0_ex"))
                ds.Tables[tbname].Columns.Add(new DataColumn("stt_rec0_ex", typeof(string)));
            if (!ds.Tables[tbname].Columns.Contains("empt_group"))
                ds.Tables[tbname].Columns.Add(new DataColumn("empt_group", typeof(string)));

            var rows = (from x in ds.Tables[tbname].AsEnumerable()
                        where x["stt_rec0"].ToString().Trim() != "999"
                        orderby x["stt_rec"].ToString().Trim() + (x["ma_loai"].ToString().Trim() == "90" ? "_3" : (x["stt_rec0"].ToString().Trim() == "-1" ? "_2" : "_1")) +
                            "_" + x["stt_rec0"].ToString().Trim()
                        select x).ToArray();

            // stt restarts at 1 whenever stt_rec differs from the previous row's. The check starts
            // at "@" so the first row always starts a voucher.
            int stt = 1;
            string stt_rec_check = "@";
            for (int i = 0; i < rows.Count(); i++)
            {
                bool is_same = false;
                if (stt_rec_check != rows[i]["stt_rec"].ToString().Trim())
                {
                    stt = 1;
                    is_same = true;
                }
                rows[i]["stt"] = stt;
                rows[i]["empt_group"] = "1";
                // stt_rec0_ex is stt padded to width 4 by StartUp.PadLeft, so the view can sort it
                // as text.
                rows[i]["stt_rec0_ex"] = StartUp.PadLeft(stt, 4);
                stt++;
                if (is_same) stt_rec_check = rows[i]["stt_rec"].ToString().Trim();


            }
            #region Sort
            // Numbered rows have empt_group "1" and sort first in descending order, followed by
            // the rows left out above. Within each part the view orders by the padded number.
            ds.Tables[tbname].DefaultView.Sort = "empt_group DESC,stt_rec0_ex";
            #endregion
        }
        #region Valid
        /// <summary>
        /// The only check before printing, previewing or exporting: the signing date box must hold
        /// a valid value. Otherwise a message is shown and false is returned.
        /// </summary>
        private bool CheckValid()
        {
            if (!txtNgay_ky.IsValueValid)
            {
                JalroTra.ExMessageBox.Show(2024, "Ngày ký không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return false;
            }
            return true;
        }

        #endregion
        /// <summary>
        /// Adds tien_add_cl (tien plus tien_cl) to each detail row, then the per-voucher sum
        /// t_tien_add_cl to each header row, each paired with an _nt column. The detail columns are
        /// created only when tien_cl, tien and tien_nt exist, with the data types of tien and
        /// tien_nt.
        /// </summary>
        private void AddTienCL(DataSet ds)
        {
            #region AddTienCL
            if (ds.Tables.Contains("TableCT"))
            {
                if (!ds.Tables["TableCT"].Columns.Contains("tien_add_cl") && ds.Tables["TableCT"].Columns.Contains("tien_cl") && ds.Tables["TableCT"].Columns.Contains("tien") && ds.Tables["TableCT"].Columns.Contains("tien_nt"))
                {
                    var newcol = new DataColumn("tien_add_cl");
                    newcol.DataType = ds.Tables["TableCT"].Columns["tien"].DataType;
                    ds.Tables["TableCT"].Columns.Add(newcol);

                    newcol = new DataColumn("tien_add_cl_nt");
                    newcol.DataType = ds.Tables["TableCT"].Columns["tien_nt"].DataType;
                    ds.Tables["TableCT"].Columns.Add(newcol);
                }

                // Every detail row is written again on each call, so repeated calls give the same
                // result.
                foreach (DataRow row in ds.Tables["TableCT"].Rows)
                {
                    decimal tien_cl = JalroTra.Sys.Data.ToDec(row["tien_cl"]);
                    decimal tien = JalroTra.Sys.Data.ToDec(row["tien"]);
                    decimal tien_cl_nt = JalroTra.Sys.Data.ToDec(row["tien_cl"]);
                    decimal tien_nt = JalroTra.Sys.Data.ToDec(row["tien"]);
                    if (ds.Tables["TableCT"].Columns.Contains("tien_add_cl"))
                        row["tien_add_cl"] = tien + tien_cl;
                    if (ds.Tables["TableCT"].Columns.Contains("tien_add_cl_nt"))
                        row["tien_add_cl_nt"] = tien_nt + tien_cl_nt;
                }
            }

            // Header sums are built from the detail column by trimmed stt_rec, over live rows
            // only. Example: lines with tien_add_cl 300 and 700 give t_tien_add_cl 1000.
            if (ds.Tables.Contains("TablePH") && ds.Tables.Contains("TableCT"))
            {
                if (!ds.Tables["TablePH"].Columns.Contains("t_tien_add_cl"))
                {
                    var newcol = new DataColumn("t_tien_add_cl");
                    newcol.DataType = ds.Tables["TablePH"].Columns["t_tien"].DataType;
                    ds.Tables["TablePH"].Columns.Add(newcol);

                    newcol = new DataColumn("t_tien_add_cl_nt");
                    newcol.DataType = ds.Tables["TablePH"].Columns["t_tien_nt"].DataType;
                    ds.Tables["TablePH"].Columns.Add(newcol);
                }

                foreach (DataRow row in ds.Tables["TablePH"].Rows)
                {
                    row["t_tien_add_cl"] = SumFunction(ds.Tables["TableCT"], "tien_add_cl", row["stt_rec"].ToString().Trim());
                    row["t_tien_add_cl_nt"] = SumFunction(ds.Tables["TableCT"], "tien_add_cl_nt", row["stt_rec"].ToString().Trim());
                }
            }
            #endregion
        }
        /// <summary>
        /// Sets to 0 every cost and unit-price column that exists in any table of the grid's data
        /// source, so these figures print as zero. Line columns are zeroed on every row except
        /// stt_rec0 "999" rows, while header total columns starting with "t_" are zeroed on all
        /// rows. A table without stt_rec0 has all its rows zeroed.
        /// </summary>
        private void UpdateEmptyVonToDataPrint()
        {
            #region EmptyVonToDataPrint
            DataSet ds = GridSearch.DSource;
            string[] columns = new string[] { "gia", "gia_nt", "tien", "tien_nt", "t_tien", "t_tien_nt", "tien_add_cl", "tien_add_cl_nt", "t_tien_add_cl", "t_tien_add_cl_nt" };
            foreach (DataTable tb in ds.Tables)
            {
                // The rows are copied into an array once per table, before the column loop writes
                // to them.
                var rows = tb.Rows.Cast<DataRow>().ToArray();
                foreach (string col in columns)
                {
                    if (tb.Columns.Contains(col))
                    {
                        foreach (DataRow r in rows)
                            if ((!tb.Columns.Contains("stt_rec0") || r["stt_rec0"].ToString().Trim() != "999") || col.StartsWith("t_"))
                            {
                                r[col] = 0;
                            }
                    }
                }
            }
            #endregion
        }
    }
}
