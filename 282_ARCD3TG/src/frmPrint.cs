/*
 * Lets the user pick a report template and print, preview or export the DsPrint set that F7 in
 * StartUp fills. GridSearch lists the templates of the group named in CommandInfo's rep_file. The
 * mau and lan cells of the chosen row decide between VND and foreign-currency amounts and between
 * languages. Xem splits the group columns into pages of five slots and, for each page, refills
 * tbHeader and tbColumn before previewing or printing that page. The report layout therefore reads
 * fixed header1–header5 and Column1–Column5 fields.
 */
#region

using System;
using System.Data;
using JalroTra;
using LorlaNor;

#endregion

namespace ARCD3TG
{
    /// <summary>
    ///     Interaction logic for frmPrint.xaml
    /// </summary>
    public partial class frmPrint : Form
    {
        /// <summary>
        /// Printing, previewing and double-clicking a template all close the window after Xem
        /// returns.
        /// </summary>
        private void btnin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Xem(false);
            Close();
        }

        private void btnxem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Xem(true);
            Close();
        }

        private void btnthoat_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DSource is bound only when the window loads, so DsPrint must already be filled before
        /// the window is shown.
        /// </summary>
        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            GridSearch.DSource = DsPrint;
            btnxem.Focus();
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Xem(true);
            Close();
        }

        public DataSet DsPrint = new DataSet();

        /// <summary>
        /// Reads StartUp.CommandInfo, so the command row must already be loaded when this window is
        /// created.
        /// </summary>
        public frmPrint()
        {
            InitializeComponent();

            BindingSysObj = StartupBase.SysObj; // Gán obj để di chuyển trong form
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
        }

        private void Xem(bool isPreview)
        {
            // Does nothing unless a data record is selected in the template grid.
            var oBrowse = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (oBrowse != null)
            {
                string mau = oBrowse.Cells["mau"].Value.ToString().Trim();
                // Only the text "Việt" selects Vietnamese. Any other language cell gives English.
                string lan = oBrowse.Cells["lan"].Value.ToString().Trim().Equals("Việt") ? "V" : "E";
                DataTable dtNhom = DsPrint.Tables["tbListnhom"];
                // One page per five group slots, computed from the period count. Example: ky_bc 7
                // gives 7/5+1 = 2 pages covering slots 0–4 and 5–9, and ky_bc 4 gives 1 page.
                var loop = StartUp.ky_bc / 5 + 1;
                for (var i = 0; i < loop; i++)
                {
                    string reHeader1 = "", reHeader2 = "", reHeader3 = "", reHeader4 = "", reHeader5 = "";
                    string col1 = null, col2 = null, col3 = null, col4 = null, col5 = null;
                    LoadColumn(ref reHeader1, ref col1, dtNhom, mau, lan, 5 * i);
                    LoadColumn(ref reHeader2, ref col2, dtNhom, mau, lan, (5 * i) + 1);
                    LoadColumn(ref reHeader3, ref col3, dtNhom, mau, lan, (5 * i) + 2);
                    LoadColumn(ref reHeader4, ref col4, dtNhom, mau, lan, (5 * i) + 3);
                    LoadColumn(ref reHeader5, ref col5, dtNhom, mau, lan, (5 * i) + 4);

                    // gán dòng cho tbHeader
                    DsPrint.Tables["tbHeader"].Clear();
                    // Each page clears the previous page's header row first, so the report sees
                    // only the current page's five headers.
                    var drH = DsPrint.Tables["tbHeader"].NewRow();
                    drH["header1"] = reHeader1.Trim().ToUpper();
                    drH["header2"] = reHeader2.Trim().ToUpper();
                    drH["header3"] = reHeader3.Trim().ToUpper();
                    drH["header4"] = reHeader4.Trim().ToUpper();
                    drH["header5"] = reHeader5.Trim().ToUpper();
                    DsPrint.Tables["tbHeader"].Rows.Add(drH);
                    // gán dòng cho tbColumn
                    DsPrint.Tables["tbColumn"].Clear();
                    DataTable dt = new DataTable();
                    // LoadColumn fills slots in order and leaves a slot null past the total
                    // column. So the first null ends the list, and only the columns before it are
                    // copied.
                    if (col1 == null)
                    {
                        // ToTable with true keeps only distinct rows over the selected columns.
                        dt = DsPrint.Tables["tbDetail"].DefaultView.ToTable(true,
                            new[] {"stt", "ma_kh", "ten_kh", "ten_kh2"}).Copy();
                    }
                    else if (col2 == null)
                    {
                        dt = DsPrint.Tables["tbDetail"].DefaultView.ToTable(true,
                            new[] {"stt", "ma_kh", "ten_kh", "ten_kh2", col1}).Copy();
                    }
                    else if (col3 == null)
                    {
                        dt = DsPrint.Tables["tbDetail"].DefaultView.ToTable(true,
                            new[] {"stt", "ma_kh", "ten_kh", "ten_kh2", col1, col2}).Copy();
                    }
                    else if (col4 == null)
                    {
                        dt = DsPrint.Tables["tbDetail"].DefaultView.ToTable(true,
                            new[] {"stt", "ma_kh", "ten_kh", "ten_kh2", col1, col2, col3}).Copy();
                    }
                    else if (col5 == null)
                    {
                        dt = DsPrint.Tables["tbDetail"].DefaultView.ToTable(true,
                            new[] {"stt", "ma_kh", "ten_kh", "ten_kh2", col1, col2, col3, col4}).Copy();
                    }
                    else
                    {
                        dt = DsPrint.Tables["tbDetail"].DefaultView.ToTable(true,
                            new[] {"stt", "ma_kh", "ten_kh", "ten_kh2", col1, col2, col3, col4, col5}).Copy();
                    }
                    foreach (DataRow t in dt.Rows)
                    {
                        drH = DsPrint.Tables["tbColumn"].NewRow();
                        drH["stt"] = t["stt"];
                        drH["ma_kh"] = t["ma_kh"];
                        // The printed name column takes ten_kh or ten_kh2 according to the
                        // template's language.
                        drH["ten_kh"] = lan.Equals("V") ? t["ten_kh"] : t["ten_kh2"];
                        if (col1 != null) drH["Column1"] = t[col1];
                        if (col2 != null) drH["Column2"] = t[col2];
                        if (col3 != null) drH["Column3"] = t[col3];
                        if (col4 != null) drH["Column4"] = t[col4];
                        if (col5 != null) drH["Column5"] = t[col5];
                        DsPrint.Tables["tbColumn"].Rows.Add(drH);
                    }

                    // Previews or prints each page inside the loop, so a report with two pages
                    // runs twice.
                    if (isPreview)
                        GridSearch.V_Xem(false);
                    else
                        GridSearch.V_In(1);
                }

            }
        }

        /// <summary>
        /// Fills one slot. Index i below the group count gives that group's name and its
        /// ps_no/ps_co column (with _nt for non-VND). i equal to the count gives the total column.
        /// A larger i leaves header and col unchanged. Example: 3 groups on page 0 fill slots 0–2
        /// with groups and slot 3 with tc, and leave slot 4 empty.
        /// </summary>
        private void LoadColumn(ref string header, ref string col, DataTable dtNhom, string mau, string lang, int i)
        {
            if (i < dtNhom.Rows.Count)
            {
                header = dtNhom.Rows[i]["ten_nhom"].ToString().Trim() +
                         (mau == "VND" ? "" : (lang.Equals("V") ? " n.tệ" : " FC"));
                col = mau == "VND"
                    ? (StartUp.NoCo.Equals("1") ? "ps_no" : "ps_co") + dtNhom.Rows[i]["nhom"].ToString().Trim()
                    : (StartUp.NoCo.Equals("1") ? "ps_no_nt" : "ps_co_nt") + dtNhom.Rows[i]["nhom"].ToString().Trim();
            }
            else
            {
                if (i == dtNhom.Rows.Count)
                {
                    header = mau == "VND"
                        ? (lang.Equals("V") ? "TỔNG CỘNG" : "TOTAL")
                        : (lang.Equals("V") ? "TỔNG CỘNG n.tệ" : "TOTAL FC");
                    // The total slot uses tc for VND templates and tc_nt otherwise.
                    col = mau == "VND" ? "tc" : "tc_nt";
                }
            }
        }

        /// <summary>
        /// Passes this window's native handle to the PDF export, with an empty string as the first
        /// argument.
        /// </summary>
        private void BtnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, handle);
        }
    }
}
