/*
 * Builds and shows the printable data for a report grid. On load it takes the tagged rows of
 * StartUp.dsGlso1 "tableDetail" and splits each balance into separate _no and _co columns by its
 * flag. It then fetches detail rows through PrintData, adds a copy of "tableInfo" and a one-row
 * total from GetSumTable, and links filter rows to detail rows by tk = tk_ref. Xem and In later
 * refill DsPrint's "tableDetail" from PrintData, either for the whole StartUp.selected string at
 * once or per tagged account, and have the grid preview or print it. Form_Loaded must run first,
 * since both methods read tables it adds to DsPrint.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Data.SqlClient;
using System.Data;

namespace GLSO1FC
{
    /// <summary>
    /// Interaction logic for frmPrint.xaml
    /// </summary>
    public partial class FrmPrint 
    {
        /// <summary>
        /// After Form_Loaded this holds "tableFilter", "tableDetail", "tableInfo" and "tblSum" plus
        /// relation "rl". It is the grid's data source, and Xem and In rewrite its "tableDetail" in
        /// place.
        /// </summary>
        public DataSet DsPrint = new DataSet();

        /// <summary>
        /// The report group comes from CommandInfo["rep_file"]. The export caption comes from
        /// GetSysVar when M_LAN is "V" and from GetSysVar2 otherwise.
        /// </summary>
        public FrmPrint()
        {
            InitializeComponent();
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString();
            if (JalroTra.StartupBase.M_LAN.Equals("V"))
                BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                BtnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Working on a copy keeps the row filter and the added columns out of StartUp's shared
            // table.
            DataTable tblFilter = StartUp.dsGlso1.Tables["tableDetail"].Copy();
            // ToTable materializes only the rows the view filter keeps, as a new table with the
            // same columns.
            tblFilter.DefaultView.RowFilter = "tag=1";
            tblFilter = tblFilter.DefaultView.ToTable();
            tblFilter.TableName = "tableFilter";
            // Each column is added only when absent, so a source that already carries it does not
            // raise a duplicate-column error.
            if (!tblFilter.Columns.Contains("du_dau_no")) tblFilter.Columns.Add("du_dau_no", typeof(decimal));
            if (!tblFilter.Columns.Contains("du_dau_co")) tblFilter.Columns.Add("du_dau_co", typeof(decimal));
            if (!tblFilter.Columns.Contains("du_dau_nt_no")) tblFilter.Columns.Add("du_dau_nt_no", typeof(decimal));
            if (!tblFilter.Columns.Contains("du_dau_nt_co")) tblFilter.Columns.Add("du_dau_nt_co", typeof(decimal));
            if (!tblFilter.Columns.Contains("du_cuoi_no")) tblFilter.Columns.Add("du_cuoi_no", typeof(decimal));
            if (!tblFilter.Columns.Contains("du_cuoi_co")) tblFilter.Columns.Add("du_cuoi_co", typeof(decimal));
            if (!tblFilter.Columns.Contains("du_cuoi_nt_no")) tblFilter.Columns.Add("du_cuoi_nt_no", typeof(decimal));
            if (!tblFilter.Columns.Contains("du_cuoi_nt_co")) tblFilter.Columns.Add("du_cuoi_nt_co", typeof(decimal));
            // Each balance is first written to both its _no and _co columns, then the side
            // opposite the flag is zeroed. Example: du_dau 500 with no_co1 "C" gives du_dau_co 500
            // and du_dau_no 0. A flag that is neither "N" nor "C" leaves the amount in both
            // columns.
            foreach (DataRow row in tblFilter.Rows)
            {
                row["du_dau_no"] = row["du_dau"];
                row["du_dau_co"] = row["du_dau"];
                row["du_dau_nt_no"] = row["du_dau_nt"];
                row["du_dau_nt_co"] = row["du_dau_nt"];
                row["du_cuoi_no"] = row["du_cuoi"];
                row["du_cuoi_co"] = row["du_cuoi"];
                row["du_cuoi_nt_no"] = row["du_cuoi_nt"];
                row["du_cuoi_nt_co"] = row["du_cuoi_nt"];
                if (row["no_co1"].ToString().Trim().Equals("C"))
                {
                    row["du_dau_no"] = 0;
                    row["du_dau_nt_no"] = 0;
                }
                if (row["no_co1"].ToString().Trim().Equals("N"))
                {
                    row["du_dau_co"] = 0;
                    row["du_dau_nt_co"] = 0;
                }
                // no_co2 governs the du_cuoi columns the same way that no_co1 governs the du_dau
                // columns.
                if (row["no_co2"].ToString().Trim().Equals("C"))
                {
                    row["du_cuoi_no"] = 0;
                    row["du_cuoi_nt_no"] = 0;
                }
                if (row["no_co2"].ToString().Trim().Equals("N"))
                {
                    row["du_cuoi_co"] = 0;
                    row["du_cuoi_nt_co"] = 0;
                }
            }
            // StartUp.selected may list several accounts separated by ';', and PrintData merges
            // them into one table.
            DataSet dsDetail = PrintData(StartUp.selected);
            // A DataTable can belong to only one DataSet, so tables owned by other sets are added
            // as copies.
            DsPrint.Tables.Add(tblFilter);
            DsPrint.Tables.Add(dsDetail.Tables["tableDetail"].Copy());
            DsPrint.Tables.Add(StartUp.dsReport.Tables["tableInfo"].Copy());
            // The total is built after the extra columns exist, so its cloned schema includes
            // them.
            DsPrint.Tables.Add(GetSumTable(tblFilter));
            // The false argument creates no constraints, so detail rows whose tk_ref matches no
            // filter tk do not throw.
            DsPrint.Relations.Add(new DataRelation("rl", DsPrint.Tables["tableFilter"].Columns["tk"], DsPrint.Tables["tableDetail"].Columns["tk_ref"], false));
            // The source is assigned only after every table and the relation exist.
            GridSearch.DSource = DsPrint;
            // Double-clicking the grid's preview runs the same path as the view button, without
            // the extra Close.
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
        }

        /// <summary>
        /// Returns a one-row table with tblFilter's schema. It sums the eight dk/ck amount columns
        /// over every filter row, nets debit minus credit into the _no columns, and then sets a
        /// side flag and a positive amount.
        /// </summary>
        public DataTable GetSumTable(DataTable tblFilter)
        {
            DataTable tblSum = tblFilter.Clone();
            tblSum.TableName = "tblSum";

            DataRow dr;
            //tinh tong
            dr = tblSum.NewRow();
            // The row is added before the loop so the sums accumulate in place, starting from
            // whatever ToDec returns for the new row's empty fields.
            tblSum.Rows.Add(dr);
            foreach (DataRow r in tblFilter.Rows)
            {
                dr["du_no_dk"] = StartUp.ToDec(r["du_no_dk"]) + StartUp.ToDec(dr["du_no_dk"]);
                dr["du_co_dk"] = StartUp.ToDec(r["du_co_dk"]) + StartUp.ToDec(dr["du_co_dk"]);
                dr["du_no_ck"] = StartUp.ToDec(r["du_no_ck"]) + StartUp.ToDec(dr["du_no_ck"]);
                dr["du_co_ck"] = StartUp.ToDec(r["du_co_ck"]) + StartUp.ToDec(dr["du_co_ck"]);

                dr["du_no_dk_nt"] = StartUp.ToDec(r["du_no_dk_nt"]) + StartUp.ToDec(dr["du_no_dk_nt"]);
                dr["du_co_dk_nt"] = StartUp.ToDec(r["du_co_dk_nt"]) + StartUp.ToDec(dr["du_co_dk_nt"]);
                dr["du_no_ck_nt"] = StartUp.ToDec(r["du_no_ck_nt"]) + StartUp.ToDec(dr["du_no_ck_nt"]);
                dr["du_co_ck_nt"] = StartUp.ToDec(r["du_co_ck_nt"]) + StartUp.ToDec(dr["du_co_ck_nt"]);

            }
            // Each _no column now holds debit total minus credit total. Example: du_no_dk 500 and
            // du_co_dk 300 give 200.
            dr["du_no_dk"] = StartUp.ToDec(dr["du_no_dk"]) - StartUp.ToDec(dr["du_co_dk"]); ;
            dr["du_no_ck"] = StartUp.ToDec(dr["du_no_ck"]) - StartUp.ToDec(dr["du_co_ck"]);
            dr["du_no_dk_nt"] = StartUp.ToDec(dr["du_no_dk_nt"]) - StartUp.ToDec(dr["du_co_dk_nt"]);
            dr["du_no_ck_nt"] = StartUp.ToDec(dr["du_no_ck_nt"]) - StartUp.ToDec(dr["du_co_ck_nt"]);

            // The flags start blank, and each branch below then sets one of them.
            dr["no_co1"] = dr["no_co2"] = dr["no_co_nt2"] = dr["no_co_nt2"] = "";
            // A positive net gives "N" and keeps it in du_no_dk. Continuing the example: net 200
            // gives no_co1 "N", du_dau 200 and du_co_dk 0. A negative net such as -200 gives "C"
            // and du_dau 200.
            if (StartUp.ToDec(dr["du_no_dk"]) > 0)
            {
                dr["no_co1"] = "N";
                dr["du_dau"] = dr["du_no_dk"];
                dr["du_co_dk"] = 0;
            }
            else if (StartUp.ToDec(dr["du_no_dk"]) < 0)
            {
                dr["no_co1"] = "C";
                dr["du_dau"] = -StartUp.ToDec(dr["du_no_dk"]);
                dr["du_no_dk"] = 0;
            }
            else
            {
                // A net of exactly zero leaves the flag blank and zeroes both the amount and
                // du_no_dk.
                dr["no_co1"] = "";
                dr["du_dau"] = 0;
                dr["du_no_dk"] = 0;
            }
            if (StartUp.ToDec(dr["du_no_ck"]) > 0)
            {
                dr["no_co2"] = "N";
                dr["du_cuoi"] = dr["du_no_ck"];
                dr["du_co_ck"] = 0;
            }
            else if (StartUp.ToDec(dr["du_no_ck"]) < 0)
            {
                dr["no_co2"] = "C";
                dr["du_cuoi"] = -StartUp.ToDec(dr["du_no_ck"]);
                dr["du_no_ck"] = 0;
            }
            else
            {
                dr["no_co2"] = "";
                dr["du_cuoi"] = 0;
                dr["du_no_ck"] = 0;
            }

            // The foreign-currency variants write no_co_nt1 and no_co_nt2 instead of no_co1 and
            // no_co2.
            if (StartUp.ToDec(dr["du_no_dk_nt"]) > 0)
            {
                dr["no_co_nt1"] = "N";
                dr["du_dau_nt"] = dr["du_no_dk_nt"];
                dr["du_co_dk_nt"] = 0;
            }
            else if (StartUp.ToDec(dr["du_no_dk_nt"]) < 0)
            {
                dr["no_co_nt1"] = "C";
                dr["du_dau_nt"] = -StartUp.ToDec(dr["du_no_dk_nt"]);
                dr["du_no_dk_nt"] = 0;
            }
            else
            {
                dr["no_co_nt1"] = "";
                dr["du_dau_nt"] = 0;
                dr["du_no_dk_nt"] = 0;
            }
            if (StartUp.ToDec(dr["du_no_ck_nt"]) > 0)
            {
                dr["no_co_nt2"] = "N";
                dr["du_cuoi_nt"] = dr["du_no_ck_nt"];
                dr["du_co_ck_nt"] = 0;
            }
            else if (StartUp.ToDec(dr["du_no_ck_nt"]) < 0)
            {
                dr["no_co_nt2"] = "C";
                dr["du_cuoi_nt"] = -StartUp.ToDec(dr["du_no_ck_nt"]);
                dr["du_no_ck_nt"] = 0;
            }
            else
            {
                dr["no_co_nt2"] = "";
                dr["du_cuoi_nt"] = 0;
                dr["du_no_ck_nt"] = 0;
            }
            return tblSum;
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Xem();
        }

        /// <summary>
        /// Does nothing unless the grid has an active record. For nhom_bc "LT" it makes one
        /// PrintData call for all of StartUp.selected and one preview. Otherwise it previews each
        /// tagged account in turn, and for "TT" it also narrows the filter table to that account.
        /// The form closes afterwards.
        /// </summary>
        void Xem()
        {
            Infragistics.Windows.DataPresenter.DataRecord dr = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (dr != null)
            {
                string store = StartUp.CommandInfo["store_proc"].ToString().Split('|')[1];
                DataSet dsData = null;
                if (dr.Cells["nhom_bc"].Value.ToString().Trim().Equals("LT"))
                {
                    try
                    {
                        dsData = PrintData(StartUp.selected);
                        // Clearing and accepting before the merge replaces the rows while keeping
                        // the same table object, so the grid binding and relation "rl" stay
                        // attached.
                        DsPrint.Tables["tableDetail"].Rows.Clear();
                        DsPrint.Tables["tableDetail"].AcceptChanges();
                        // The last table of PrintData's result is the one it renames
                        // "tableDetail".
                        DsPrint.Tables["tableDetail"].Merge(dsData.Tables[dsData.Tables.Count - 1]);
                        foreach (DataRow r in DsPrint.Tables["tableDetail"].Rows)
                        {
                            // Rows whose trimmed ma_nt is "VND" get a blank ma_nt and a null
                            // ty_gia before display.
                            if (r["ma_nt"].ToString().Trim() == "VND")
                            {
                                r["ma_nt"] = "";
                                r["ty_gia"] = DBNull.Value;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed fetch is only logged, and the preview still runs on whatever
                        // "tableDetail" holds.
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    GridSearch.V_Xem();
                }
                else
                {
                    // tag is compared to the string "True", so rows whose tag is false or null are
                    // skipped.
                    DataRow[] rowFilter = StartUp.dsGlso1.Tables["tableDetail"].Rows.Cast<DataRow>().Where(x => x["tag"].ToString() == "True").ToArray();
                    for (int i = 0; i < rowFilter.Length; i++)
                    {
                        dsData = PrintData(rowFilter[i]["tk"].ToString());
                        DsPrint.Tables["tableDetail"].Rows.Clear();
                        DsPrint.Tables["tableDetail"].AcceptChanges();
                        DsPrint.Tables["tableDetail"].Merge(dsData.Tables[dsData.Tables.Count - 1]);
                        foreach (DataRow r in DsPrint.Tables["tableDetail"].Rows)
                        {
                            if (r["ma_nt"].ToString().Trim() == "VND")
                            {
                                r["ma_nt"] = "";
                                r["ty_gia"] = DBNull.Value;
                            }
                        }
                        if (dr.Cells["nhom_bc"].Value.ToString().Trim().Equals("TT"))
                        {
                            var selected = rowFilter[i]["tk"].ToString();
                            // For "TT", only this account's row stays visible in "tableFilter".
                            // Other groups keep every tagged account visible.
                            DsPrint.Tables["tableFilter"].DefaultView.RowFilter = " tk = '" + selected + "'";
                        }
                        // The argument is true for every account but the last. With three tagged
                        // accounts it is passed true, true, false.
                        GridSearch.V_Xem(i != rowFilter.Length-1);
                       
                    }
                }
                this.Close();
            }
        }

        /// <summary>
        /// Runs the stored procedure for the first ';'-separated account in sTk, then once per
        /// further account, merging rows into the first result's last table, renamed "tableDetail".
        /// Dates and unit come from StartUp.cmd, and LoaiBC from StartUp.LoaiBC. A blank row is
        /// then appended and the running idu_ columns are filled.
        /// </summary>
        private static DataSet PrintData(string sTk)
        {
            DataSet dsDetail;
            //lay du lieu cua so ton dau
            SqlCommand cmdDetail = new SqlCommand();
            // The procedure name is the part after the first '|' in CommandInfo["store_proc"], so
            // that value needs at least one '|'.
            string store = StartUp.CommandInfo["store_proc"].ToString().Split('|')[1];
            // T-SQL EXEC accepts a variable holding a procedure name, so the name travels as a
            // parameter.
            cmdDetail.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @Ma_dvcs, @LoaiBC";
            cmdDetail.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = sTk.Split(';')[0];
            cmdDetail.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = StartUp.cmd.Parameters["@ngay_ct1"].Value;
            cmdDetail.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = StartUp.cmd.Parameters["@ngay_ct2"].Value;
            cmdDetail.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp.cmd.Parameters["@ma_dvcs"].Value;
            cmdDetail.Parameters.Add("@LoaiBC", SqlDbType.Int).Value = StartUp.LoaiBC;
            dsDetail = JalroTra.StartupBase.SysObj.ExcuteReader(cmdDetail);
            dsDetail.Tables[dsDetail.Tables.Count - 1].TableName = "tableDetail";

            // loop table duoc chon de loc
            for (int i = 1; i < sTk.Split(';').Count(); i++)
            {
                // The same command is reused with only @tk changed. Example: "111;131" queries 111
                // first, and this loop runs once, for 131.
                cmdDetail.Parameters["@tk"].Value = sTk.Split(';')[i];
                DataSet dsDetail2 = JalroTra.StartupBase.SysObj.ExcuteReader(cmdDetail);
                // With no primary key on the table, Merge appends the rows.
                dsDetail.Tables[dsDetail.Tables.Count - 1].Merge(dsDetail2.Tables[dsDetail2.Tables.Count - 1]);
            }
            // The appended blank row is never read as a source, so after the loop it holds the
            // cumulative totals of all real rows.
            DataRow r = dsDetail.Tables["tableDetail"].NewRow();
            dsDetail.Tables["tableDetail"].Rows.Add(r);
            for (int i = 0; i < dsDetail.Tables["tableDetail"].Rows.Count; i++)
            {
                // The first row starts at zero, and each later idu_ equals the previous row's idu_
                // plus its ps_. Example: ps_no 100 then 50 gives idu_no 0, 100, then 150 on the
                // appended row. The previous row's values must be non-null decimals for the casts
                // to succeed.
                if (i == 0)
                {
                    dsDetail.Tables["tableDetail"].Rows[i]["idu_no"] = 0;
                    dsDetail.Tables["tableDetail"].Rows[i]["idu_co"] = 0;
                    dsDetail.Tables["tableDetail"].Rows[i]["idu_no_nt"] = 0;
                    dsDetail.Tables["tableDetail"].Rows[i]["idu_co_nt"] = 0;
                }
                else
                {
                    dsDetail.Tables["tableDetail"].Rows[i]["idu_no"] = (decimal)dsDetail.Tables["tableDetail"].Rows[i - 1]["idu_no"] + (decimal)dsDetail.Tables["tableDetail"].Rows[i - 1]["ps_no"];
                    dsDetail.Tables["tableDetail"].Rows[i]["idu_co"] = (decimal)dsDetail.Tables["tableDetail"].Rows[i - 1]["idu_co"] + (decimal)dsDetail.Tables["tableDetail"].Rows[i - 1]["ps_co"];
                    dsDetail.Tables["tableDetail"].Rows[i]["idu_no_nt"] = (decimal)dsDetail.Tables["tableDetail"].Rows[i - 1]["idu_no_nt"] + (decimal)dsDetail.Tables["tableDetail"].Rows[i - 1]["ps_no_nt"];
                    dsDetail.Tables["tableDetail"].Rows[i]["idu_co_nt"] = (decimal)dsDetail.Tables["tableDetail"].Rows[i - 1]["idu_co_nt"] + (decimal)dsDetail.Tables["tableDetail"].Rows[i - 1]["ps_co_nt"];
                }
            }
            return dsDetail;
        }


        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Xem();
             this.Close();
        }

        /// <summary>
        /// Follows the same branching as Xem but prints with V_In(1) and keeps ma_nt and ty_gia
        /// unchanged. The form closes even when there is no active record.
        /// </summary>
        void In()
        {
            Infragistics.Windows.DataPresenter.DataRecord dr = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (dr != null)
            {
                string store = StartUp.CommandInfo["store_proc"].ToString().Split('|')[1];
                DataSet dsData = null;
                if (dr.Cells["nhom_bc"].Value.ToString().Trim().Equals("LT"))
                {
                    try
                    {
                        dsData = PrintData(StartUp.selected);
                        DsPrint.Tables["tableDetail"].Rows.Clear();
                        DsPrint.Tables["tableDetail"].AcceptChanges();
                        DsPrint.Tables["tableDetail"].Merge(dsData.Tables[dsData.Tables.Count - 1]);
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    GridSearch.V_In(1);
                }
                else
                {
                    // Checks tag on every row of the shared table by index, printing only rows
                    // whose tag reads "True".
                    for (int i = 0; i < StartUp.dsGlso1.Tables["tableDetail"].Rows.Count; i++)
                    {
                        if (StartUp.dsGlso1.Tables["tableDetail"].Rows[i]["tag"].ToString() == "True")
                        {
                            dsData = PrintData(StartUp.dsGlso1.Tables["tableDetail"].Rows[i]["tk"].ToString());
                            DsPrint.Tables["tableDetail"].Rows.Clear();
                            DsPrint.Tables["tableDetail"].AcceptChanges();
                            DsPrint.Tables["tableDetail"].Merge(dsData.Tables[dsData.Tables.Count - 1]);
                            if (dr.Cells["nhom_bc"].Value.ToString().Trim().Equals("TT"))
                            {
                                var selected = StartUp.dsGlso1.Tables["tableDetail"].Rows[i]["tk"].ToString();
                                DsPrint.Tables["tableFilter"].DefaultView.RowFilter = " tk = '" + selected + "'";
                            }
                            GridSearch.V_In(1);
                        }
                    }
                }
            }
            this.Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
          In();
           this.Close();
        }

        /// <summary>
        /// Passes an empty string and this window's native handle to the grid's PDF export.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            var handle = new WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty,handle);
        }
    }
}
