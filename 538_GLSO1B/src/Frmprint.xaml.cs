/*
 * Builds report tables from the shared StartUp.dstmp data and hands them to the GridSearch report
 * grid for preview, printing or export. On load it fills dsReport with renamed copies of tbDetail
 * plus an info table. When a report row is chosen, Xem rebuilds dsReport according to that row's
 * nhom_bc value. For "InLT" it makes one report whose detail rows carry opening and closing
 * figures for each date; for any other value it splits tbDetail by the dates in tableDauky and
 * runs one preview or print per date. Both paths read account fields from StartUp._Form.
 */
namespace GLSO1B {
    public partial class FrmPrint : JalroTra.Form {
        /// <summary>
        /// Form_Loaded and Xem both rebuild this set and GridSearch reads it through DSource, so
        /// the names of its tables must stay distinct.
        /// </summary>
        public System.Data.DataSet dsReport = new System.Data.DataSet();

        public FrmPrint() {
            InitializeComponent();
			BindingSysObj= JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;

            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();

            // The comparison is case-sensitive, so any M_LAN value other than exactly "V" takes
            // the GetSysVar2 caption.
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V")) {
                BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            } else {
                BtnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e) {           
            System.Data.DataTable dtParamCaption = new System.Data.DataTable("tbDetail");
            // This copy is taken before the blank row below is added, so with an empty tbDetail
            // this table stays empty while the three sum copies each get one blank row.
            dtParamCaption = StartUp.dstmp.Tables["tbDetail"].Copy();
            dtParamCaption.TableName = "tbDetail";
            // This adds the row to the shared StartUp.dstmp table itself, so every later reader of
            // tbDetail sees it, Xem included.
            if (StartUp.dstmp.Tables["tbDetail"].Rows.Count == 0)
                StartUp.dstmp.Tables["tbDetail"].Rows.Add(StartUp.dstmp.Tables["tbDetail"].NewRow());

            //tong du dau ky
            System.Data.DataTable dtSumDk = new System.Data.DataTable("tbSumDk");
            dtSumDk = StartUp.dstmp.Tables["tbDetail"].Copy();
            // Each copy keeps the name "tbDetail" until it is renamed, and adding two tables with
            // the same name to dsReport throws, so each rename must come before the Add calls.
            dtSumDk.TableName = "tbSumDk";

            //tong phat sinh trong ky
            System.Data.DataTable dtSumTk = new System.Data.DataTable("tbSumTk");
            dtSumTk = StartUp.dstmp.Tables["tbDetail"].Copy();
            dtSumTk.TableName = "tbSumTk";

            //tong du cuoi ky
            System.Data.DataTable dtSumCk = new System.Data.DataTable("tbSumCk");
            dtSumCk = StartUp.dstmp.Tables["tbDetail"].Copy();
            dtSumCk.TableName = "tbSumCk";


            dsReport.Tables.Add(dtSumDk); // du dau ky	
            dsReport.Tables.Add(dtSumTk); // du trong ky
            dsReport.Tables.Add(dtSumCk); // du cuoi ky
            dsReport.Tables.Add(dtParamCaption); // detail
            // Copy gives dsReport its own instance rather than the table CreateTableInfo returned;
            // all four arguments are empty here.
            dsReport.Tables.Add(StartUp.CreateTableInfo("", "", "", "").Copy());
            // The columns are added after the table has joined dsReport, and the report still sees
            // them because it is the same object. Xem fills these columns in the InLT layout.
            dtParamCaption.Columns.Add("dien_giai_dk1");
            dtParamCaption.Columns.Add("dien_giai_dk2");
            dtParamCaption.Columns.Add("du_dk", typeof(decimal));
            dtParamCaption.Columns.Add("du_dk_nt", typeof(decimal));
            dtParamCaption.Columns.Add("dien_giai_ck1");
            dtParamCaption.Columns.Add("dien_giai_ck2");
            dtParamCaption.Columns.Add("du_ck", typeof(decimal));
            dtParamCaption.Columns.Add("du_ck_nt", typeof(decimal));
            // The handler is subscribed on every load; double-clicking the report preview runs Xem
            // in preview mode.
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            GridSearch.DSource = dsReport;
        }

        void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Xem(true);
        }

        private void btnin_Click(object sender, System.Windows.RoutedEventArgs e) {
            Xem(false);
        }

        /// <summary>
        /// Rebuilds dsReport for the active report row, then previews it when isPreview is true and
        /// prints it otherwise; with no active record it does nothing.
        /// </summary>
        private void Xem(bool isPreview) {
            Infragistics.Windows.DataPresenter.DataRecord dtRow = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (dtRow == null) return;

            System.Data.DataRowView tempDtRow = dtRow.DataItem as System.Data.DataRowView;
            string rep_file = tempDtRow["nhom_bc"].ToString();

            // The comparison ignores case, so "inlt" also takes this branch.
            if (string.Compare(rep_file, "InLT", true) == 0) {
                dsReport.Tables.Clear();

                System.Data.DataTable dtParamCaption = new System.Data.DataTable("tbDetail");
                // Keeps every tbDetail row whose bold is blank after trimming, across all dates.
                // CopyToDataTable throws on an empty sequence, so at least one such row must
                // exist.
                dtParamCaption = System.Data.DataTableExtensions.CopyToDataTable(System.Linq.Enumerable.Where(System.Linq.Enumerable.Cast<System.Data.DataRow>(StartUp.dstmp.Tables["tbDetail"].Rows), x => x["bold"].ToString().Trim() == ""));
                dtParamCaption.TableName = "tbDetail";
                dsReport.Tables.Add(dtParamCaption);

                // Here ma_nt comes from the txttk lookup's result row, not from tableDauky as in
                // the branch for each date.
                dsReport.Tables.Add(StartUp.CreateTableInfo("", StartUp._Form.txttk.Text.Trim(), StartUp._Form.tblten_tk.Text.Trim(), StartUp._Form.txttk.RowResult["ma_nt"].ToString()).Copy());
                dtParamCaption.Columns.Add("dien_giai_dk1");
                dtParamCaption.Columns.Add("dien_giai_dk2");
                dtParamCaption.Columns.Add("du_dk", typeof(decimal));
                dtParamCaption.Columns.Add("du_dk_nt", typeof(decimal));
                dtParamCaption.Columns.Add("dien_giai_ck1");
                dtParamCaption.Columns.Add("dien_giai_ck2");
                dtParamCaption.Columns.Add("du_ck", typeof(decimal));
                dtParamCaption.Columns.Add("du_ck_nt", typeof(decimal));

                // For each date in tableDauky, the detail rows whose ngay_ct equals that date get
                // that date's figures; rows on dates not listed keep the new columns as DBNull.
                for (int i = 0; i < StartUp.dstmp.Tables["tableDauky"].Rows.Count; i++) {
                    System.DateTime ngay = System.Convert.ToDateTime(StartUp.dstmp.Tables["tableDauky"].Rows[i]["ngay"]);
                    // The query is lazy and runs only in the foreach below. Its cast needs ngay_ct
                    // to be non-null in every detail row.
                    var items = System.Linq.Enumerable.Where(System.Linq.Enumerable.Cast<System.Data.DataRow>(dtParamCaption.Rows), x => (System.DateTime)x["ngay_ct"] == ngay);

                    object dien_giai_dk1 = "";
                    object dien_giai_dk2 = "";
                    // These defaults stay in place when the date has no matching row.
                    var du_dk = (object)0;
                    var du_dk_nt = (object)0;
                    // The tbDetail row with stt_ct_nkc -3 on this date feeds the _dk fields.
                    // SingleOrDefault throws if there are two such rows, and the casts need
                    // stt_ct_nkc to be a decimal in every row.
                    System.Data.DataRow drDk = System.Linq.Enumerable.SingleOrDefault(System.Linq.Enumerable.Cast<System.Data.DataRow>(StartUp.dstmp.Tables["tbDetail"].Rows), x => (decimal)x["stt_ct_nkc"] == -3 && (System.DateTime)x["ngay_ct"] == ngay);
                    if (drDk != null) {
                        dien_giai_dk1 = drDk["dien_giai1"];
                        dien_giai_dk2 = drDk["dien_giai2"];
                        // Takes ps_no when it parses above zero, otherwise ps_co: ps_no 0 with
                        // ps_co 1500 gives 1500, while ps_no 200 gives 200 whatever ps_co holds.
                        // The _nt pair follows the same rule separately.
                        du_dk = StartUp.DecimalTryParse(drDk["ps_no"]) > 0 ? drDk["ps_no"] : drDk["ps_co"];
                        du_dk_nt = StartUp.DecimalTryParse(drDk["ps_no_nt"]) > 0 ? drDk["ps_no_nt"] : drDk["ps_co_nt"];
                    }

                    object dien_giai_ck1 = "";
                    object dien_giai_ck2 = "";
                    var du_ck = (object)0;
                    var du_ck_nt = (object)0;
                    // The same lookup for the -1 row, which feeds the _ck fields.
                    System.Data.DataRow drCk = System.Linq.Enumerable.SingleOrDefault(System.Linq.Enumerable.Cast<System.Data.DataRow>(StartUp.dstmp.Tables["tbDetail"].Rows), x => (decimal)x["stt_ct_nkc"] == -1 && (System.DateTime)x["ngay_ct"] == ngay);
                    if (drCk != null) {
                        dien_giai_ck1 = drCk["dien_giai1"];
                        dien_giai_ck2 = drCk["dien_giai2"];
                        du_ck = StartUp.DecimalTryParse(drCk["ps_no"]) > 0 ? drCk["ps_no"] : drCk["ps_co"];
                        du_ck_nt = StartUp.DecimalTryParse(drCk["ps_no_nt"]) > 0 ? drCk["ps_no_nt"] : drCk["ps_co_nt"];
                    }

                    foreach (var item in items) {
                        item["dien_giai_dk1"] = dien_giai_dk1;
                        item["dien_giai_dk2"] = dien_giai_dk2;
                        item["du_dk"] = du_dk;
                        item["du_dk_nt"] = du_dk_nt;
                        item["dien_giai_ck1"] = dien_giai_ck1;
                        item["dien_giai_ck2"] = dien_giai_ck2;
                        item["du_ck"] = du_ck;
                        item["du_ck_nt"] = du_ck_nt;
                    }
                }

                // The form closes first; GridSearch then outputs the single combined set once.
                this.Close();
                if (isPreview)
                    GridSearch.V_Xem(false);
                else
                    GridSearch.V_In(1);
            } else {
                if (dtRow != null) {
                    // With no dates, the set built by Form_Loaded is output unchanged, and the
                    // method returns without closing the form.
                    if (StartUp.dstmp.Tables["tableDauky"].Rows.Count == 0) {
                        if (isPreview) GridSearch.V_Xem(true); else GridSearch.V_In(1);
                        return;
                    }
                    // Each pass clears and refills dsReport and outputs it at once, so three dates
                    // give three separate previews or print runs.
                    for (int i = 0; i < StartUp.dstmp.Tables["tableDauky"].Rows.Count; i++) {
                        dsReport.Tables.Clear();
                        System.DateTime ngay = System.Convert.ToDateTime(StartUp.dstmp.Tables["tableDauky"].Rows[i]["ngay"]);
                        //param
                        System.Data.DataTable dtParamCaption = new System.Data.DataTable("tbDetail");
                        // This is the same blank-bold filter, narrowed to this date.
                        // CopyToDataTable throws if the date has no such row, and the same holds
                        // for the -3, -2 and -1 selections below.
                        dtParamCaption = System.Data.DataTableExtensions.CopyToDataTable(System.Linq.Enumerable.Where(System.Linq.Enumerable.Cast<System.Data.DataRow>(StartUp.dstmp.Tables["tbDetail"].Rows), x => x["bold"].ToString().Trim() == "" && (System.DateTime)x["ngay_ct"] == ngay));
                        dtParamCaption.TableName = "tbDetail";

                        System.Data.DataTable dtSumDk = new System.Data.DataTable("tbSumDk");
                        dtSumDk = System.Data.DataTableExtensions.CopyToDataTable(System.Linq.Enumerable.Where(System.Linq.Enumerable.Cast<System.Data.DataRow>(StartUp.dstmp.Tables["tbDetail"].Rows), x => (decimal)x["stt_ct_nkc"] == -3 && (System.DateTime)x["ngay_ct"] == ngay));
                        dtSumDk.TableName = "tbSumDk";
                        foreach (System.Data.DataRow row in dtSumDk.Rows) {
                            // so_du follows the same rule: ps_no 0 with ps_co 800 gives 800. The
                            // -2 rows get no so_du, and the copy keeps tbDetail's schema, so so_du
                            // must exist there.
                            row["so_du"] = StartUp.DecimalTryParse(row["ps_no"]) > 0 ? row["ps_no"] : row["ps_co"];
                            row["so_du_nt"] = StartUp.DecimalTryParse(row["ps_no_nt"]) > 0 ? row["ps_no_nt"] : row["ps_co_nt"];
                        }

                        System.Data.DataTable dtSumTk = new System.Data.DataTable("tbSumTk");
                        dtSumTk = System.Data.DataTableExtensions.CopyToDataTable(System.Linq.Enumerable.Where(
                            System.Linq.Enumerable.Cast<System.Data.DataRow>(StartUp.dstmp.Tables["tbDetail"].Rows), x => (decimal)x["stt_ct_nkc"] == -2 && (System.DateTime)x["ngay_ct"] == ngay));
                        dtSumTk.TableName = "tbSumTk";

                        System.Data.DataTable dtSumCk = new System.Data.DataTable("tbSumCk");
                        dtSumCk = System.Data.DataTableExtensions.CopyToDataTable(System.Linq.Enumerable.Where(
                            System.Linq.Enumerable.Cast<System.Data.DataRow>(StartUp.dstmp.Tables["tbDetail"].Rows), x => (decimal)x["stt_ct_nkc"] == -1 && (System.DateTime)x["ngay_ct"] == ngay));
                        dtSumCk.TableName = "tbSumCk";

                        dtSumDk.TableName = "tbSumDk";
                        foreach (System.Data.DataRow row in dtSumCk.Rows) {
                            row["so_du"] = StartUp.DecimalTryParse(row["ps_no"]) > 0 ? row["ps_no"] : row["ps_co"];
                            row["so_du_nt"] = StartUp.DecimalTryParse(row["ps_no_nt"]) > 0 ? row["ps_no_nt"] : row["ps_co_nt"];
                        }


                        dsReport.Tables.Add(dtSumDk); // du dau ky	
                        dsReport.Tables.Add(dtSumTk); // du trong ky
                        dsReport.Tables.Add(dtSumCk); // du cuoi ky
                        dsReport.Tables.Add(dtParamCaption); // detail

                        // The info table gets this date and the ma_nt of this tableDauky row.
                        dsReport.Tables.Add(StartUp.CreateTableInfo(ngay, StartUp._Form.txttk.Text.Trim(), StartUp._Form.tblten_tk.Text.Trim(), StartUp.dstmp.Tables["tableDauky"].Rows[i]["ma_nt"].ToString().Trim()).Copy());

                        SmReport.ReportManager V_ReportManager = new SmReport.ReportManager(JalroTra.StartupBase.SysObj, StartUp.CommandInfo["rep_file"].ToString(), StartUp.KindStyleReport);

                        // DSource is reassigned on each pass so that the output uses this date's
                        // tables.
                        GridSearch.DSource = dsReport;

                        if (isPreview) GridSearch.V_Xem(true); else GridSearch.V_In(1);
                    }
                }
                // This is reached after every date has been output.
                this.Close();
            }
        }

        private void btnthoat_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }

        private void btnXem_Click(object sender, System.Windows.RoutedEventArgs e) {
            Xem(true);
        }

        private void BtnExport_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Passes the form's native window handle, together with an empty string, to V_XuatPdf.
            System.IntPtr lHwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, lHwnd);
        }


    }
}
