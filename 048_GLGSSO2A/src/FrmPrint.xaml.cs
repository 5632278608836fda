/*
 * Lets the user preview, print or export journal-voucher listings for each ticked voucher in
 * StartUp.dsGlgsso2, through the GridSearch report control that reads the form's DsPrint dataset.
 * The constructor links the grid to the system object and a report group, and Form_Loaded binds
 * DsPrint and the double-click handler, so both run before any button does real work. Preview,
 * print and double-click close the window and then call Xem. For each ticked voucher, Xem recopies
 * the source tables into DsPrint, fills the title and header rows, and splits the non-zero amount
 * columns into pages of six. It fills tbColumn and tbSum for each page before calling preview or
 * print.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using System.Windows.Input;
using SmReport;
using GLGSSO2A.Properties;
using LordeVik;
using SmErrorLib;
using System.Windows.Interop;

namespace GLGSSO2A
{
    public partial class FrmPrint : Form
    {
        /// <summary>
        /// Shared data for the report: Form_Loaded hands it to GridSearch.DSource, and Xem removes
        /// and re-adds its tables and rewrites tbHeader, tbColumn and tbSum for each page, so the
        /// grid always reads whatever Xem left here last.
        /// </summary>
        public DataSet DsPrint = new DataSet();

        public FrmPrint()
        {
            InitializeComponent();
            base.BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);

            GridSearch.LocalSysObj = StartupBase.SysObj;
            // The report group comes from the "rep_file" entry of the startup command info,
            // trimmed; this selects which report templates GridSearch lists.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();

            // When the M_LAN option is "V" the export caption is read with GetSysVar, otherwise
            // with GetSysVar2, so the button label follows the interface language.
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Double-clicking a report template in the grid behaves like the preview button. The
            // handler is added on every Loaded event, and the data source is bound at the same
            // point.
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            GridSearch.DSource = DsPrint;
        }

        /// <summary>
        /// Closes the form first, then runs Xem in preview mode; DsPrint stays reachable through
        /// this object after the window closes.
        /// </summary>
        void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Close();
            Xem(true);
        }
        /// <summary>
        /// Print path: the same sequence as preview, but Xem calls V_In(1) for each page instead of
        /// V_Xem.
        /// </summary>
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Xem(false);
        }
        /// <summary>
        /// A null obj makes the method parse the text of defaultvalue instead. The returned value
        /// is whatever Double.TryParse leaves in val.
        /// </summary>
        public Double ParseDouble(object obj, Double defaultvalue)
        {
            Double val;
            Double.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out val);
            return val;
        }
        /// <summary>
        /// Builds and sends one report per ticked voucher, and one per six-column page within it.
        /// Nothing happens when no template record is active in GridSearch.XGReport or no row is
        /// ticked.
        /// </summary>
        private void Xem(bool isPreview)
        {
            var selectedRow = GridSearch.XGReport.ActiveRecord as DataRecord;

            if (null != selectedRow)
            {
                // Ticked vouchers are the rows of the first source table whose "tag" converts to
                // 1; their stt_ctgs values drive the loop. Blank entries are skipped further down.
                string[] arrSttCtGs = StartUp.dsGlgsso2.Tables[0].AsEnumerable().Where(list => Convert.ToInt16(list["tag"]) == 1).Select(list => list["stt_ctgs"].ToString()).ToArray();
                // The template's "mau" value, trimmed. When it equals "VND", foreign-currency
                // columns are left out of the header list.
                String mau = selectedRow.Cells["mau"].Value.ToString().Trim();
                // Header language is "V" only when the template's "lan" cell reads exactly "Việt"
                // after trimming; any other value gives English headers.
                String ngon_ngu = selectedRow.Cells["lan"].Value.ToString().Trim().Equals("Việt") ? "V" : "E";

                if (arrSttCtGs.Length > 0)
                {
                    foreach (String SttCtgs in arrSttCtGs)
                    {
                        if (!string.IsNullOrEmpty(SttCtgs.Trim()))
                        {
                            // The four source tables are removed and then recopied for every
                            // voucher, so that edits to TbInfo and the row filters start from
                            // clean copies each time.
                            DsPrint.Tables.Remove("tbBrowse");
                            DsPrint.Tables.Remove("tbReport");
                            DsPrint.Tables.Remove("tbListnhom");
                            DsPrint.Tables.Remove("TbInfo");

                            DsPrint.Tables.Add(StartUp.dsGlgsso2.Tables["tbBrowse"].Copy());
                            DsPrint.Tables.Add(StartUp.dsGlgsso2.Tables["tbReport"].Copy());
                            DsPrint.Tables.Add(StartUp.dsGlgsso2.Tables["tbListnhom"].Copy());
                            DsPrint.Tables.Add(StartUp.dsGlgsso2.Tables["TbInfo"].Copy());

                            // Both views are narrowed to the current voucher; the quoted value is
                            // compared as text against stt_ctgs.
                            DsPrint.Tables["tbBrowse"].DefaultView.RowFilter = "stt_ctgs = '" + SttCtgs.ToString() + "'";
                            DsPrint.Tables["tbReport"].DefaultView.RowFilter = "stt_ctgs = '" + SttCtgs.ToString() + "'";

                            // Header facts come from the first filtered tbBrowse row, so the
                            // voucher must have at least one row there.
                            string no_co = DsPrint.Tables["tbBrowse"].DefaultView[0]["no_co"].ToString().Trim();
                            string so_lo = DsPrint.Tables["tbBrowse"].DefaultView[0]["so_lo"].ToString().Trim();
                            string tk = DsPrint.Tables["tbBrowse"].DefaultView[0]["tk"].ToString().Trim();
                            string ten_tk = DsPrint.Tables["tbBrowse"].DefaultView[0]["ten_tk"].ToString().Trim();
                            string ten_tk2 = DsPrint.Tables["tbBrowse"].DefaultView[0]["ten_tk2"].ToString().Trim();
                            String Ngay_lo = Convert.ToDateTime(DsPrint.Tables["tbBrowse"].DefaultView[0]["ngay_lo"]).ToString("dd-MM-yyyy");
                            // no_co equal to "1" selects the debit wording for both titles; any
                            // other value, including "3", selects credit.
                            string vtDebitCredit = no_co == "1" ? "Nợ" : "Có";
                            string vtDebitCredit_E = no_co == "1" ? "Debit" : "Credit";
                            string strTitle = @"Bảng kê chứng từ ghi " + vtDebitCredit + " của tài khoản " + tk + " kiêm CTGS số: " + so_lo;
                            string strTitle2 = vtDebitCredit_E + " transaction listing of account " + tk + ", concurrently journal voucher no.: " + so_lo;

                            // TbInfo row 0 carries the voucher titles and the account caption in
                            // Vietnamese and English, all upper-cased, e.g. tk "111" and name
                            // "Tiền mặt" give "TK: 111 - TIỀN MẶT".
                            DsPrint.Tables["TbInfo"].Rows[0]["title"] = strTitle.ToUpper();
                            DsPrint.Tables["TbInfo"].Rows[0]["title2"] = strTitle2.ToUpper();
                            DsPrint.Tables["TbInfo"].Rows[0]["so_lo"] = so_lo;
                            DsPrint.Tables["TbInfo"].Rows[0]["ten_tk"] = string.Format("Tk: {0} - {1}", tk, ten_tk).ToUpper();
                            DsPrint.Tables["TbInfo"].Rows[0]["ten_tk2"] = string.Format("Account: {0} - {1}", tk, ten_tk2).ToUpper();

                            // The first cell of tbListnhom holds a semicolon-separated list of
                            // bracketed amount column names, e.g. "[C111];[N_nt331]" becomes
                            // "C111" and "N_nt331" after the brackets are stripped below.
                            string[] arrHeader = DsPrint.Tables["tbListnhom"].Rows[0][0].ToString().Split(';');
                            string curName = "";
                            string curHeaderName = "";

                            // One row per amount column that will be printed: "nhom" is the field
                            // name and "ten_nhom" is its upper-cased caption.
                            DataTable dtHeader = new DataTable("dtNhom");
                            dtHeader.Columns.Add("nhom");
                            dtHeader.Columns.Add("ten_nhom");
                            for (int i = 0; i < arrHeader.Length; i++)
                            {
                                // The cleaned name is also written back into arrHeader.
                                curName = arrHeader[i] = arrHeader[i].Replace("[", "").Replace("]", "").Trim();

                                // A column is kept only if its sum over the current voucher's rows
                                // in the third source table is non-zero. The result of Compute is
                                // cast straight to decimal.
                                if ((decimal)StartUp.dsGlgsso2.Tables[2].Compute("sum(" + curName + ")", "stt_ctgs = '" + SttCtgs.ToString() + "'") != 0)
                                {
                                    //Tên cột
                                    switch (curName)
                                    {
                                        // The four total columns are matched by exact name before
                                        // the prefix rules, because otherwise "T_N" and the other
                                        // totals would fall into the credit branch below.
                                        case "T_N":
                                            curHeaderName = ngon_ngu == "V" ? "Tổng có" : "Creadit Total";
                                            break;
                                        case "T_N_nt":
                                            curHeaderName = ngon_ngu == "V" ? "Tổng có n.tệ" : "FC Creadit Total";
                                            break;
                                        case "T_C":
                                            curHeaderName = ngon_ngu == "V" ? "Tổng nợ" : "Debit Total";
                                            break;
                                        case "T_C_nt":
                                            curHeaderName = ngon_ngu == "V" ? "Tổng nợ n.tệ" : "FC Debit Total";
                                            break;
                                        default:
                                            // Names beginning with "C" get a debit caption and all
                                            // others a credit caption. A "_nt" form drops four
                                            // characters and a plain form drops one. For example,
                                            // "C_nt111" gives "Nợ tk n.tệ 111" and "N331" gives
                                            // "Có tk 331".
                                            if (no_co == "3")
                                            {
                                                if (curName.StartsWith("C"))
                                                {
                                                    if (curName.StartsWith("C_nt"))
                                                        curHeaderName = (ngon_ngu == "V" ? @"Nợ tk n.tệ " : "FC Debit \naccount\n ") + curName.Substring(4);
                                                    else
                                                        curHeaderName = (ngon_ngu == "V" ? @"Nợ tk " : "Debit \naccount\n ") + curName.Substring(1);
                                                }
                                                else
                                                {
                                                    if (curName.StartsWith("N_nt"))
                                                        curHeaderName = (ngon_ngu == "V" ? @"Có tk n.tệ " : "FC Credit \naccount\n ") + curName.Substring(4);
                                                    else
                                                        curHeaderName = (ngon_ngu == "V" ? @"Có tk " : "Credit \naccount\n ") + curName.Substring(1);
                                                }
                                            }
                                            else
                                            {
                                                if (curName.StartsWith("C"))
                                                {
                                                    if (curName.StartsWith("C_nt"))
                                                        curHeaderName = (ngon_ngu == "V" ? @"Nợ tk n.tệ " : "FC Debit \naccount\n ") + curName.Substring(4);
                                                    else
                                                        curHeaderName = (ngon_ngu == "V" ? @"Nợ tk " : "Debit \naccount\n ") + curName.Substring(1);
                                                }
                                                else
                                                {
                                                    if (curName.StartsWith("N_nt"))
                                                        curHeaderName = (ngon_ngu == "V" ? @"Có tk n.tệ " : "FC Credit \naccount\n ") + curName.Substring(4);
                                                    else
                                                        curHeaderName = (ngon_ngu == "V" ? @"Có tk " : "Credit \naccount\n ") + curName.Substring(1);
                                                }
                                            }
                                            break;
                                    }

                                    // Foreign-currency columns are dropped for a "VND" template
                                    // after their caption is built, so they never reach dtHeader.
                                    if (curName.Contains("_nt") && mau.Equals("VND"))
                                    {
                                        continue;
                                    }

                                    dtHeader.Rows.Add(curName, curHeaderName.ToUpper());
                                }
                            }

                            // When no amount column survives for a voucher, the report is still
                            // shown or printed once with the copied tables, and the loop then
                            // moves on to the next ticked voucher.
                            if (dtHeader.Rows.Count == 0)
                            {
                                // Nothing else is filled for this voucher; the report runs on the
                                // freshly copied tables, with tbHeader, tbColumn and tbSum still
                                // holding the previous voucher's contents or their earlier state.
                                if (isPreview)
                                    GridSearch.V_Xem(false);
                                else
                                    GridSearch.V_In(1);

                                continue;
                            }

                            // Pages of six columns: 8 columns give strpage 1 and endpage 2, so the
                            // loop runs twice, with columns 0–5 on page 0 and columns 6–7 on page
                            // 1.
                            int rows = dtHeader.Rows.Count;
                            int strpage = rows / 6;
                            int endpage = rows % 6;

                            string curfield1 = "";
                            string curfield2 = "";
                            string curfield3 = "";
                            string curfield4 = "";
                            string curfield5 = "";
                            string curfield6 = "";


                            string curValue1 = "";
                            string curValue2 = "";
                            string curValue3 = "";
                            string curValue4 = "";
                            string curValue5 = "";
                            string curValue6 = "";

                            // On each page, slots past the last column get an empty caption and a
                            // null field name. Because 6*j is always below the row count here,
                            // slot 1 is always filled.
                            for (int j = 0; j < strpage + (endpage > 0 ? 1 : 0); j++)
                            {
                                if ((6 * j) < dtHeader.Rows.Count)
                                {
                                    curValue1 = dtHeader.Rows[6 * j]["ten_nhom"].ToString().Trim();
                                    curfield1 = dtHeader.Rows[6 * j]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    curValue1 = "";
                                    curfield1 = null;
                                }

                                if ((6 * j + 1) < dtHeader.Rows.Count)
                                {
                                    curValue2 = dtHeader.Rows[6 * j + 1]["ten_nhom"].ToString().Trim();
                                    curfield2 = dtHeader.Rows[6 * j + 1]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    curValue2 = "";
                                    curfield2 = null;
                                }
                                if ((6 * j + 2) < dtHeader.Rows.Count)
                                {
                                    curValue3 = dtHeader.Rows[6 * j + 2]["ten_nhom"].ToString().Trim();
                                    curfield3 = dtHeader.Rows[6 * j + 2]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    curValue3 = "";
                                    curfield3 = null;
                                }
                                if ((6 * j + 3) < dtHeader.Rows.Count)
                                {
                                    curValue4 = dtHeader.Rows[6 * j + 3]["ten_nhom"].ToString().Trim();
                                    curfield4 = dtHeader.Rows[6 * j + 3]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    curValue4 = "";
                                    curfield4 = null;
                                }
                                if ((6 * j + 4) < dtHeader.Rows.Count)
                                {
                                    curValue5 = dtHeader.Rows[6 * j + 4]["ten_nhom"].ToString().Trim();
                                    curfield5 = dtHeader.Rows[6 * j + 4]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    curValue5 = "";
                                    curfield5 = null;
                                }
                                if ((6 * j + 5) < dtHeader.Rows.Count)
                                {
                                    curValue6 = dtHeader.Rows[6 * j + 5]["ten_nhom"].ToString().Trim();
                                    curfield6 = dtHeader.Rows[6 * j + 5]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    curValue6 = "";
                                    curfield6 = null;
                                }

                                // tbHeader is cleared and given one row per page, so the report
                                // only ever sees the six captions of the current page.
                                DsPrint.Tables["tbHeader"].Clear();
                                DataRow rheader = DsPrint.Tables["tbHeader"].NewRow();
                                rheader["header1"] = curValue1.Trim().ToUpper();
                                rheader["header2"] = curValue2.Trim().ToUpper();
                                rheader["header3"] = curValue3.Trim().ToUpper();
                                rheader["header4"] = curValue4.Trim().ToUpper();
                                rheader["header5"] = curValue5.Trim().ToUpper();
                                rheader["header6"] = curValue6.Trim().ToUpper();
                                DsPrint.Tables["tbHeader"].Rows.Add(rheader);

                                DsPrint.Tables["tbColumn"].Clear();
                                DsPrint.Tables["tbSum"].Clear();

                                DataTable data = new DataTable();
                                // The null field names decide how many amount columns to project:
                                // on the 8-column example, page 1 has curfield3 null and takes
                                // stt, ngay_ct, so_ct, dien_giai plus two amounts.
                                if (curfield1 == null)
                                {
                                    // ToTable with distinct set to true keeps one copy of rows
                                    // that match on every selected column, and it reads only the
                                    // rows the voucher filter lets through.
                                    data = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, new string[] { "stt", "ngay_ct", "so_ct", "dien_giai" }).Copy();
                                }
                                else if (curfield2 == null)
                                {
                                    data = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, new string[] { "stt", "ngay_ct", "so_ct", "dien_giai", curfield1 }).Copy();
                                }
                                else if (curfield3 == null)
                                {
                                    data = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, new string[] { "stt", "ngay_ct", "so_ct", "dien_giai", curfield1, curfield2 }).Copy();
                                }
                                else if (curfield4 == null)
                                {
                                    data = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, new string[] { "stt", "ngay_ct", "so_ct", "dien_giai", curfield1, curfield2, curfield3 }).Copy();
                                }
                                else if (curfield5 == null)
                                {
                                    data = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, new string[] { "stt", "ngay_ct", "so_ct", "dien_giai", curfield1, curfield2, curfield3, curfield4 }).Copy();
                                }
                                else if (curfield6 == null)
                                {
                                    data = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, new string[] { "stt", "ngay_ct", "so_ct", "dien_giai", curfield1, curfield2, curfield3, curfield4, curfield5 }).Copy();
                                }
                                else
                                {
                                    data = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, new string[] { "stt", "ngay_ct", "so_ct", "dien_giai", curfield1, curfield2, curfield3, curfield4, curfield5, curfield6 }).Copy();
                                }

                                // One running total per slot; slots without a field stay 0 and are
                                // still written to tbSum.
                                decimal sum1 = 0;
                                decimal sum2 = 0;
                                decimal sum3 = 0;
                                decimal sum4 = 0;
                                decimal sum5 = 0;
                                decimal sum6 = 0;

                                // Detail rows go to tbColumn under generic names Column1–Column6
                                // in slot order, so the report layout does not depend on the real
                                // field names.
                                int ii = 1;
                                foreach (DataRow r in data.Rows)
                                {
                                    rheader = DsPrint.Tables["tbColumn"].NewRow();
                                    rheader["stt"] = ii++;
                                    rheader["ngay_ct"] = r["ngay_ct"];
                                    rheader["so_ct"] = r["so_ct"];
                                    rheader["dien_giai"] = r["dien_giai"];
                                    if (curfield1 != null)
                                    {
                                        rheader["Column1"] = r[curfield1];
                                        // Each amount is unboxed directly as decimal, so the
                                        // source columns are expected to hold decimal values.
                                        sum1 += (decimal)r[curfield1];
                                    }
                                    if (curfield2 != null)
                                    {
                                        rheader["Column2"] = r[curfield2];
                                        sum2 += (decimal)r[curfield2];
                                    }
                                    if (curfield3 != null)
                                    {
                                        rheader["Column3"] = r[curfield3];
                                        sum3 += (decimal)r[curfield3];
                                    }
                                    if (curfield4 != null)
                                    {
                                        rheader["Column4"] = r[curfield4];
                                        sum4 += (decimal)r[curfield4];
                                    }
                                    if (curfield5 != null)
                                    {
                                        rheader["Column5"] = r[curfield5];
                                        sum5 += (decimal)r[curfield5];
                                    }
                                    if (curfield6 != null)
                                    {
                                        rheader["Column6"] = r[curfield6];
                                        sum6 += (decimal)r[curfield6];
                                    }
                                    DsPrint.Tables["tbColumn"].Rows.Add(rheader);
                                }

                                // tbSum gets a single row per page with the six slot totals, e.g.
                                // amounts 100 and 250 in slot 1 give sum1 = 350.
                                DataRow r1 = DsPrint.Tables["tbSum"].NewRow();

                                r1["sum1"] = sum1;
                                r1["sum2"] = sum2;
                                r1["sum3"] = sum3;
                                r1["sum4"] = sum4;
                                r1["sum5"] = sum5;
                                r1["sum6"] = sum6;
                                DsPrint.Tables["tbSum"].Rows.Add(r1);

                                // Renumbers stt from 1 in the order of the table's default view.
                                int stt = 1;
                                foreach (DataRowView r2 in DsPrint.Tables["tbColumn"].DefaultView)
                                {
                                    r2["stt"] = stt++;
                                }

                                // Each page is previewed or printed as soon as it is filled,
                                // because the next iteration clears tbHeader, tbColumn and tbSum.
                                if (isPreview) // Xem
                                    GridSearch.V_Xem(true);
                                else // In
                                    GridSearch.V_In(1);

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Closes the window without building any report.
        /// </summary>
        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Preview button: closes the form, then runs Xem in preview mode, the same as a
        /// double-click on a template.
        /// </summary>
        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Xem(true);
        }

        /// <summary>
        /// Export does not call Xem, so it uses whatever DsPrint currently holds. The window's
        /// native handle is passed to V_XuatPdf together with an empty string argument.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, handle);
        }
    }
}
