/*
 * A WPF dialog that lists report layouts in a grid and, for each voucher flagged in the shared
 * StartUp.dsGlgsso2 data, rebuilds the print data set and previews or prints it. The preview and
 * print buttons and a double-click on a grid row close the window, then call Xem with a preview
 * flag. Xem copies fresh source tables into DsPrint, fills the TbInfo titles, and works out which
 * amount columns to show. It then pushes the report out in batches of at most six columns, one
 * batch per output. DsPrint is the data set the grid binds to, so each output call prints whatever
 * Xem last wrote into it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Data;
using LorlaNor;
using SmReport;
using System.Windows.Interop;

namespace GLGSSO2B
{
    /// <summary>
    /// Interaction logic for FrmPrint.xaml
    /// </summary>
    public partial class FrmPrint : JalroTra.Form
    {
        /// <summary>
        /// Shared by the grid, which binds to it on load, and by Xem, which rewrites its tables
        /// before every output call. Besides the four tables Xem swaps in, it must already hold
        /// tbHeader, tbColumn and tbSum, which Xem clears and refills.
        /// </summary>
        public DataSet DsPrint = new DataSet();

        /// <summary>
        /// Wires the grid to the global system object and to the report group named in the startup
        /// command's rep_file entry. The export button's caption comes from the M_EXPORT_SIGN
        /// system variable, read through GetSysVar when the M_LAN option is "V" and through
        /// GetSysVar2 otherwise.
        /// </summary>
        public FrmPrint()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;

            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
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
            // The handler and the data source are attached on load, so double-click printing and
            // the grid's data are live only once the window has loaded.
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            GridSearch.DSource = DsPrint;
        }

        /// <summary>
        /// A double-click previews the report for the selected layout, the same way the preview
        /// button does.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Close();
            Xem(true);
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Xem(false);
        }
        /// <summary>
        /// TryParse leaves 0 in o when parsing fails, so the result is 0 for text that isn't a
        /// number. A null obj is replaced by the default's own text, which parses back to that
        /// default, for example null with 5 gives 5.
        /// </summary>
        public double ParseDouble(object obj, double defaultvalue)
        {
            double o;
            double.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out o);
            return o;
        }
        /// <summary>
        /// Builds and outputs one report per selected voucher. When isPreview is true it calls
        /// V_Xem, otherwise it calls V_In(1). The selected grid row gives the layout ("mau") and
        /// the language ("lan").
        /// </summary>
        void Xem(bool isPreview)
        {
            // If no row is active, or the active record isn't a DataRecord, e is null and nothing
            // is output.
            var e = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (e != null)
            {
                // Vouchers to print are the stt_ctgs values of rows in the first table whose tag
                // equals 1. Convert.ToInt16 requires every tag to convert to a number.
                string[] listSttCtgs =
                    StartUp.dsGlgsso2.Tables[0].AsEnumerable()
                        .Where(list => Convert.ToInt16(list["tag"]) == 1)
                        .Select(list => list["stt_ctgs"].ToString()).ToArray();
                string type = e.Cells["mau"].Value.ToString().Trim();
                // Only the exact text "Việt" selects Vietnamese column captions. Any other value
                // gives English ones.
                string lan = e.Cells["lan"].Value.ToString().Trim().Equals("Việt") ? "V" : "E";
                if (listSttCtgs.Length > 0)
                {
                    foreach (string sttctgs in listSttCtgs)
                    {
                        // Blank voucher numbers are skipped without any output.
                        if (!string.IsNullOrEmpty(sttctgs.Trim()))
                        {
                            // Each voucher starts from unmodified copies of the source tables.
                            // DataTableCollection.Remove(string) throws when the name is missing,
                            // so all four tables must already be in DsPrint. Copy is needed
                            // because a DataTable can belong to only one DataSet.
                            DsPrint.Tables.Remove("tbBrowse");
                            DsPrint.Tables.Remove("tbReport");
                            DsPrint.Tables.Remove("tbListnhom");
                            DsPrint.Tables.Remove("TbInfo");
                            DsPrint.Tables.Add(StartUp.dsGlgsso2.Tables["tbBrowse"].Copy());
                            DsPrint.Tables.Add(StartUp.dsGlgsso2.Tables["tbReport"].Copy());
                            DsPrint.Tables.Add(StartUp.dsGlgsso2.Tables["tbListnhom"].Copy());
                            DsPrint.Tables.Add(StartUp.dsGlgsso2.Tables["TbInfo"].Copy());
                            // Both views are narrowed to the current voucher. The header fields
                            // below read row 0 of the tbBrowse view, so the voucher must have at
                            // least one tbBrowse row.
                            DsPrint.Tables["tbBrowse"].DefaultView.RowFilter = "stt_ctgs = '" + sttctgs + "'";
                            DsPrint.Tables["tbReport"].DefaultView.RowFilter = "stt_ctgs = '" + sttctgs + "'";
                            string tkdu = DsPrint.Tables["tbBrowse"].DefaultView[0]["no_co"].ToString().Trim();
                            string sLo = DsPrint.Tables["tbBrowse"].DefaultView[0]["so_lo"].ToString().Trim();
                            string tk = DsPrint.Tables["tbBrowse"].DefaultView[0]["tk"].ToString().Trim();
                            string tenTK = DsPrint.Tables["tbBrowse"].DefaultView[0]["ten_tk"].ToString().Trim();
                            string tenTK2 = DsPrint.Tables["tbBrowse"].DefaultView[0]["ten_tk2"].ToString().Trim();
                            string ngayLo = Convert.ToDateTime(DsPrint.Tables["tbBrowse"].DefaultView[0]["ngay_lo"]).ToString("dd-MM-yyyy");

                            // no_co "1" marks the account as the debit side. Any other value is
                            // treated as credit. The contra-account labels further down use the
                            // opposite side.
                            var tk_tkdu = tkdu == "1" ? "Nợ" : "Có";
                            var tk_tkdu_eng = tkdu == "1" ? "Debit" : "Credit";

                            var title = "Bảng kê chứng từ ghi " + tk_tkdu + " của tài khoản "
                                        + tk + " kiêm CTGS số: " + sLo;

                            var title2 = tk_tkdu_eng + " transaction listing of account " + tk
                                         + ", concurrently journal voucher no.: " + sLo;

                            // TbInfo's first row carries the report-wide titles and labels in both
                            // languages, upper-cased.
                            DataRow dr = DsPrint.Tables["TbInfo"].Rows[0];
                            dr["title"] = title.ToUpper();
                            dr["title2"] = title2.ToUpper();
                            dr["so_lo"] = sLo;
                            dr["ten_tk"] = string.Format("Tk: {0} - {1}", tk, tenTK).ToUpper();
                            dr["ten_tk2"] = string.Format("Account: {0} - {1}", tk, tenTK2).ToUpper();
                            dr["ngay_lo"] = DsPrint.Tables["tbBrowse"].DefaultView[0]["ngay_lo"];
                            dr["no_co"] = tkdu;
                            dr["tk"] = tk;
                            dr["label_tk"] = string.Format("Ghi {0} tài khoản {1}", tk_tkdu, tk).ToUpper();
                            dr["label_tk2"] = string.Format("{0} of account {1}", tk_tkdu_eng, tk).ToUpper();
                            dr["label_tk_du"] = string.Format("Ghi {0} các tài khoản", tkdu == "1" ? "Có" : "Nợ").ToUpper();
                            dr["label_tk_du2"] = string.Format("{0} of accounts", tkdu == "1" ? "Credit" : "Debit").ToUpper();
                            // Pages are numbered per voucher. Each batch of columns below stamps
                            // its own number before output.
                            int page = 1;
                            dr["page"] = page;

                            // The first cell of tbListnhom holds a semicolon-separated list of
                            // column names. For example, "[N642];[C_nt331]" becomes "N642" and
                            // "C_nt331" once the brackets are stripped.
                            string[] list = DsPrint.Tables["tbListnhom"].Rows[0][0].ToString().Split(';');
                            string tenNhom = "";
                            string nhom = "";
                            DataTable dtNhom = new DataTable("dtNhom");
                            dtNhom.Columns.Add("nhom");
                            dtNhom.Columns.Add("ten_nhom");

                            for (int i = 0; i < list.Length; i++)
                            {
                                nhom = list[i] = list[i].Replace("[", "").Replace("]", "").Trim();
                                // A column whose total for this voucher in the third source table
                                // is zero gets no caption and no slot. The cast requires Compute
                                // to return a decimal.
                                if ((decimal)StartUp.dsGlgsso2.Tables[2].Compute(@"sum(" + nhom + @")", @"stt_ctgs = '" + sttctgs + "'") == 0)
                                    continue;
                                switch (nhom)
                                {
                                    case "T_N":
                                        tenNhom = lan == "V" ? "Tổng tiền" : "Debit Total";
                                        break;
                                    case "T_N_nt":
                                        tenNhom = lan == "V" ? "Tổng nợ n.tệ" : "FC Debit Total";
                                        break;
                                    case "T_C":
                                        tenNhom = lan == "V" ? "Tổng tiền" : "Creadit Total";
                                        break;
                                    case "T_C_nt":
                                        tenNhom = lan == "V" ? "Tổng tiền n.tệ" : "FC Creadit Total";
                                        break;
                                    default:
                                        // For names other than the four totals, the account is the
                                        // text after the prefix. For example, "C_nt331" gives "tk
                                        // n.tệ 331" and "N642" gives "tk 642". Any name not
                                        // starting with C is treated as the debit side.
                                        if (nhom.StartsWith("C"))
                                        {
                                            if (nhom.StartsWith("C_nt"))
                                                tenNhom = (lan == "V" ? "tk n.tệ " : "FC Credit \naccount\n ") + nhom.Substring(4);
                                            else
                                                tenNhom = (lan == "V" ? "tk " : "Credit \naccount\n ") + nhom.Substring(1);
                                        }
                                        else
                                        {
                                            if (nhom.StartsWith("N_nt"))
                                                tenNhom = (lan == "V" ? "tk n.tệ " : "FC Debit \naccount\n ") + nhom.Substring(4);
                                            else
                                                tenNhom = (lan == "V" ? "tk " : "Debit \naccount\n ") + nhom.Substring(1);
                                        }
                                        break;
                                }
                                // A "VND" layout keeps only columns without "_nt", and any other
                                // layout keeps only "_nt" columns. This check runs after the
                                // caption is built, so a dropped column only costs the caption
                                // work.
                                if (nhom.Contains("_nt") && type.Equals("VND")) continue;
                                if ((!nhom.Contains("_nt")) && (!type.Equals("VND"))) continue;
                                dtNhom.Rows.Add(new object[] { nhom, tenNhom.ToUpper() });
                            }
                            // With no columns left, the report is sent once as it stands. The
                            // continue then moves on to the next selected voucher.
                            if (dtNhom.Rows.Count == 0)
                            {
                                if (isPreview)
                                    GridSearch.V_Xem(false);
                                else
                                    GridSearch.V_In(1);
                                continue;
                            }
                            // Columns are printed in batches of six. For example, 8 columns give
                            // xet = 1 and du = 2, so the loop runs twice: first over columns 1–6,
                            // then over 7 and 8, with slots 3–6 left empty.
                            int count = dtNhom.Rows.Count;
                            int xet = count / 6;
                            int du = count % 6;
                            string nhom1 = "", nhom2 = "", nhom3 = "", nhom4 = "", nhom5 = "", nhom6 = "";
                            string tenNhom1 = "", tenNhom2 = "", tenNhom3 = "", tenNhom4 = "", tenNhom5 = "", tenNhom6 = "";
                            for (int i = 0; i < xet + (du > 0 ? 1 : 0); i++)
                            {
                                // A slot past the end of dtNhom gets an empty caption and a null
                                // name. The null is what the column and sum steps test to leave
                                // that slot unused.
                                if (6 * i < dtNhom.Rows.Count)
                                {
                                    tenNhom1 = dtNhom.Rows[6 * i]["ten_nhom"].ToString().Trim();
                                    nhom1 = dtNhom.Rows[6 * i]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    tenNhom1 = ""; nhom1 = null;
                                }
                                if (6 * i + 1 < dtNhom.Rows.Count)
                                {
                                    tenNhom2 = dtNhom.Rows[6 * i + 1]["ten_nhom"].ToString().Trim();
                                    nhom2 = dtNhom.Rows[6 * i + 1]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    tenNhom2 = ""; nhom2 = null;
                                }

                                if (6 * i + 2 < dtNhom.Rows.Count)
                                {
                                    tenNhom3 = dtNhom.Rows[6 * i + 2]["ten_nhom"].ToString().Trim();
                                    nhom3 = dtNhom.Rows[6 * i + 2]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    tenNhom3 = ""; nhom3 = null;
                                }

                                if (6 * i + 3 < dtNhom.Rows.Count)
                                {
                                    tenNhom4 = dtNhom.Rows[6 * i + 3]["ten_nhom"].ToString().Trim();
                                    nhom4 = dtNhom.Rows[6 * i + 3]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    tenNhom4 = ""; nhom4 = null;
                                }

                                if (6 * i + 4 < dtNhom.Rows.Count)
                                {
                                    tenNhom5 = dtNhom.Rows[6 * i + 4]["ten_nhom"].ToString().Trim();
                                    nhom5 = dtNhom.Rows[6 * i + 4]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    tenNhom5 = ""; nhom5 = null;
                                }

                                if (6 * i + 5 < dtNhom.Rows.Count)
                                {
                                    tenNhom6 = dtNhom.Rows[6 * i + 5]["ten_nhom"].ToString().Trim();
                                    nhom6 = dtNhom.Rows[6 * i + 5]["nhom"].ToString().Trim();
                                }
                                else
                                {
                                    tenNhom6 = ""; nhom6 = null;
                                }

                                #region header column
                                // The header table holds a single row with this batch's six
                                // captions. Occurrences of the "WZJWZ" marker become spaces before
                                // upper-casing.
                                DsPrint.Tables["tbHeader"].Clear();
                                DataRow b = DsPrint.Tables["tbHeader"].NewRow();
                                b["header1"] = tenNhom1.Replace("WZJWZ", " ").Trim().ToUpper();
                                b["header2"] = tenNhom2.Replace("WZJWZ", " ").Trim().ToUpper();
                                b["header3"] = tenNhom3.Replace("WZJWZ", " ").Trim().ToUpper();
                                b["header4"] = tenNhom4.Replace("WZJWZ", " ").Trim().ToUpper();
                                b["header5"] = tenNhom5.Replace("WZJWZ", " ").Trim().ToUpper();
                                b["header6"] = tenNhom6.Replace("WZJWZ", " ").Trim().ToUpper();
                                DsPrint.Tables["tbHeader"].Rows.Add(b);
                                #endregion
                                #region column
                                // tbColumn and tbSum are emptied so each batch prints only its own
                                // rows and totals.
                                DsPrint.Tables["tbColumn"].Clear();
                                DsPrint.Tables["tbSum"].Clear();
                                DataTable tbColumn = new DataTable();

                                // The distinct-rows projection takes the shared line columns plus
                                // only the non-null slot names, because slots fill from the left.
                                // The first null marks how many amount columns this batch has.
                                if (nhom1 == null)
                                {
                                    tbColumn = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, "stt", "ngay_lo", "ngay_ct", "so_ct", "dien_giai").Copy();
                                }
                                else if (nhom2 == null)
                                {
                                    tbColumn = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, "stt", "ngay_lo", "ngay_ct", "so_ct", "dien_giai", nhom1).Copy();
                                }
                                else if (nhom3 == null)
                                {
                                    tbColumn = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, "stt", "ngay_lo", "ngay_ct", "so_ct", "dien_giai", nhom1, nhom2).Copy();
                                }
                                else if (nhom4 == null)
                                {
                                    tbColumn = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, "stt", "ngay_lo", "ngay_ct", "so_ct", "dien_giai",
                                        nhom1, nhom2, nhom3).Copy();
                                }
                                else if (nhom5 == null)
                                {
                                    tbColumn = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, "stt", "ngay_lo", "ngay_ct", "so_ct", "dien_giai",
                                        nhom1, nhom2, nhom3, nhom4).Copy();
                                }
                                else if (nhom6 == null)
                                {
                                    tbColumn = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, "stt", "ngay_lo", "ngay_ct", "so_ct", "dien_giai",
                                        nhom1, nhom2, nhom3, nhom4, nhom5).Copy();
                                }
                                else
                                {
                                    tbColumn = DsPrint.Tables["tbReport"].DefaultView.ToTable(true, "stt", "ngay_lo", "ngay_ct", "so_ct", "dien_giai",
                                        nhom1, nhom2, nhom3, nhom4, nhom5, nhom6).Copy();
                                }
                                decimal sum1 = 0;
                                decimal sum2 = 0;
                                decimal sum3 = 0;
                                decimal sum4 = 0;
                                decimal sum5 = 0;
                                decimal sum6 = 0;
                                int ind = 1;
                                // Each projected row is copied into tbColumn, and its amounts go
                                // into Column1–Column6 in slot order. Running totals are kept per
                                // slot. The (decimal) casts require those cells to hold non-null
                                // decimals.
                                foreach (DataRow val in tbColumn.Rows)
                                {
                                    b = DsPrint.Tables["tbColumn"].NewRow();
                                    b["stt"] = ind++;
                                    b["ngay_lo"] = val["ngay_lo"];
                                    b["ngay_ct"] = val["ngay_ct"];
                                    b["so_ct"] = val["so_ct"];
                                    b["dien_giai"] = val["dien_giai"];
                                    if (nhom1 != null)
                                    {
                                        b["Column1"] = val[nhom1];
                                        sum1 += (decimal)val[nhom1];
                                    }
                                    if (nhom2 != null)
                                    {
                                        b["Column2"] = val[nhom2];
                                        sum2 += (decimal)val[nhom2];
                                    }
                                    if (nhom3 != null)
                                    {
                                        b["Column3"] = val[nhom3];
                                        sum3 += (decimal)val[nhom3];
                                    }
                                    if (nhom4 != null)
                                    {
                                        b["Column4"] = val[nhom4];
                                        sum4 += (decimal)val[nhom4];
                                    }
                                    if (nhom5 != null)
                                    {
                                        b["Column5"] = val[nhom5];
                                        sum5 += (decimal)val[nhom5];
                                    }
                                    if (nhom6 != null)
                                    {
                                        b["Column6"] = val[nhom6];
                                        sum6 += (decimal)val[nhom6];
                                    }

                                    DsPrint.Tables["tbColumn"].Rows.Add(b);
                                }

                                // One totals row is written per batch. Slots this batch doesn't
                                // use stay at 0.
                                DataRow c = DsPrint.Tables["tbSum"].NewRow();
                                c["sum1"] = sum1;
                                c["sum2"] = sum2;
                                c["sum3"] = sum3;
                                c["sum4"] = sum4;
                                c["sum5"] = sum5;
                                c["sum6"] = sum6;
                                DsPrint.Tables["tbSum"].Rows.Add(c);
                                // Line numbers are reassigned from 1 in the order of tbColumn's
                                // default view.
                                int index = 1;
                                foreach (DataRowView dataRowView in DsPrint.Tables["tbColumn"].DefaultView)
                                {
                                    dataRowView["stt"] = index++;
                                }
                                #endregion
                                // Post-increment stamps the current number and then advances it.
                                // The first batch gets 1 and the second gets 2.
                                dr["page"] = page++;
                                if (isPreview)
                                    GridSearch.V_Xem(true);
                                else
                                    GridSearch.V_In(1);
                            }
                        }
                    }
                }
            }
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Xem(true);
        }

        /// <summary>
        /// Exports to PDF through the grid, passing this window's native handle and an empty string
        /// as the first argument.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr activeWindowHandle = new WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, activeWindowHandle);
        }
    }
}
