/*
 * Prints or previews a report from DsPrint, five value columns at a time. Xem reads the template
 * and language from the active row of GridSearch's report list. For each batch it asks LoadColumn
 * for up to five headers and column names from the groups in tbListnhom. It then rebuilds tbHeader
 * and tbColumn from tbDetail and has GridSearch preview or print that batch. The print, preview
 * and double-click paths all run Xem and then close the window, while export hands the window
 * handle to GridSearch.
 */
using System;
using System.Windows;
using LorlaNor;

namespace ARCD2TG
{
    /// <summary>
    /// Interaction logic for frmPrint.xaml
    /// </summary>
    public partial class frmPrint : JalroTra.Form
    {

        /// <summary>
        /// Xem reads the tables tbListnhom, tbDetail, tbHeader and tbColumn from this set by name,
        /// so they are expected to exist before a print or preview; the set is also GridSearch's
        /// data source.
        /// </summary>
        public System.Data.DataSet DsPrint = new System.Data.DataSet();

        /// <summary>
        /// Constructor of frmPrint()
        /// </summary>
        public frmPrint()
        {
            this.InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);


            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;
            // The report group GridSearch shows comes from the rep_file entry of
            // StartUp.CommandInfo.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            Xem(false);

            this.Close();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Xem(true);

            this.Close();
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Double-clicking a report behaves like the preview button.
            this.GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(
                GridSearch_ReportPreviewMouseDoubleClick);

            this.GridSearch.DSource = this.DsPrint;

            btnxem.Focus();
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Xem(true);
            this.Close();
        }

        private void Xem(bool isPreview)
        {
            // Nothing happens when no report row is active.
            Infragistics.Windows.DataPresenter.DataRecord r = this.GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;

            if (r != null)
            {
                string mau = r.Cells["mau"].Value.ToString().Trim();
                // Any lan value other than "Việt" selects English texts.
                string lang = r.Cells["lan"].Value.ToString().Trim().Equals("Việt") ? "V" : "E";

                System.Data.DataTable dt = this.DsPrint.Tables["tbListnhom"];

                // Number of five-column passes, by integer division. For example, ky_bc 7 gives
                // 7/5+1 = 2 passes covering group positions 0 to 9, and ky_bc 10 gives 3 passes.
                int n = StartUp.ky_bc / 5 + 1;
                
                for (int i = 0; i < n; i++)
                {
                    string col1, col2, col3, col4, col5;
                    string header1 = "", header2 = "", header3 = "", header4 = "", header5 = "";
                    LoadColumn(ref header1, out col1, dt, mau, lang, 5 * i);
                    LoadColumn(ref header2, out col2, dt, mau, lang, 5 * i + 1);
                    LoadColumn(ref header3, out col3, dt, mau, lang, 5 * i + 2);
                    LoadColumn(ref header4, out col4, dt, mau, lang, 5 * i + 3);
                    LoadColumn(ref header5, out col5, dt, mau, lang, 5 * i + 4);

                    // Both tables are cleared on every pass, so each preview or print call sees
                    // only the current batch; tbHeader holds a single row of up to five
                    // upper-cased headers.
                    this.DsPrint.Tables["tbHeader"].Clear();
                    System.Data.DataRow h = this.DsPrint.Tables["tbHeader"].NewRow();
                    h["header1"] = header1.Trim().ToUpper();
                    h["header2"] = header2.Trim().ToUpper();
                    h["header3"] = header3.Trim().ToUpper();
                    h["header4"] = header4.Trim().ToUpper();
                    h["header5"] = header5.Trim().ToUpper();
                    this.DsPrint.Tables["tbHeader"].Rows.Add(h);

                    this.DsPrint.Tables["tbColumn"].Clear();
                    System.Data.DataTable newtable = new System.Data.DataTable();

                    // The first null column ends the batch, so only columns before it are taken.
                    // ToTable with true keeps distinct rows over stt, tk, both names and the
                    // chosen columns.
                    if (col1 == null)
                        newtable = this.DsPrint.Tables["tbDetail"].DefaultView.ToTable(true, new string[] { "stt", "tk", "ten_tk", "ten_tk2" }).Copy();
                    else if (col2 == null)
                        newtable = this.DsPrint.Tables["tbDetail"].DefaultView.ToTable(true, new string[] { "stt", "tk", "ten_tk", "ten_tk2", col1 }).Copy();
                    else if (col3 == null)
                        newtable = this.DsPrint.Tables["tbDetail"].DefaultView.ToTable(true, new string[] { "stt", "tk", "ten_tk", "ten_tk2", col1, col2 }).Copy();
                    else if (col4 == null)
                        newtable = this.DsPrint.Tables["tbDetail"].DefaultView.ToTable(true, new string[] { "stt", "tk", "ten_tk", "ten_tk2", col1, col2, col3 }).Copy();
                    else if (col5 == null)
                        newtable = this.DsPrint.Tables["tbDetail"].DefaultView.ToTable(true, new string[] { "stt", "tk", "ten_tk", "ten_tk2", col1, col2, col3, col4 }).Copy();
                    else
                        newtable = this.DsPrint.Tables["tbDetail"].DefaultView.ToTable(true, new string[] { "stt", "tk", "ten_tk", "ten_tk2", col1, col2, col3, col4, col5 }).Copy();
                    foreach (System.Data.DataRow r1 in newtable.Rows)
                    {
                        System.Data.DataRow r2 = this.DsPrint.Tables["tbColumn"].NewRow();

                        r2["stt"] = r1["stt"];
                        r2["tk"] = r1["tk"];
                        // ten_tk takes the first or the second name column depending on lang.
                        r2["ten_tk"] = lang.Equals("V") ? r1["ten_tk"] : r1["ten_tk2"];
                        if (col1 != null) r2["Column1"] = r1[col1];
                        if (col2 != null) r2["Column2"] = r1[col2];
                        if (col3 != null) r2["Column3"] = r1[col3];
                        if (col4 != null) r2["Column4"] = r1[col4];
                        if (col5 != null) r2["Column5"] = r1[col5];

                        this.DsPrint.Tables["tbColumn"].Rows.Add(r2);
                    }

                    // Each batch makes its own V_Xem or V_In call.
                    if (isPreview)
                        this.GridSearch.V_Xem(false);
                    else
                        this.GridSearch.V_In(1);
                }
            }
        }

        /// <summary>
        /// Maps position i in dtNhom to a header and a tbDetail column name. A position inside the
        /// table uses the group's ten_nhom for the header. The name is ps_no or ps_co (by
        /// StartUp.NoCo being "1"), plus _nt for non-VND templates, plus the group's nhom code; for
        /// example NoCo "1", mau VND and nhom 01 give ps_no01. The position just past the last
        /// group gives the total column tc or tc_nt, and later positions give null and leave header
        /// unchanged.
        /// </summary>
        private void LoadColumn(ref string header, out string col, System.Data.DataTable dtNhom, string mau, string lang, int i)
        {
            if (i < dtNhom.Rows.Count)
            {
                // Non-VND templates get a currency suffix on the header in the chosen language.
                header = dtNhom.Rows[i]["ten_nhom"].ToString().Trim() + (mau == "VND" ? "" : (lang.Equals("V") ? " n.tệ" : " FC"));

                if (mau == "VND")
                    col = StartUp.NoCo.Equals("1") ? "ps_no" + dtNhom.Rows[i]["nhom"].ToString().Trim() :"ps_co" + dtNhom.Rows[i]["nhom"].ToString().Trim();
                else
                    col = StartUp.NoCo.Equals("1") ? "ps_no_nt" + dtNhom.Rows[i]["nhom"].ToString().Trim() :"ps_co_nt" + dtNhom.Rows[i]["nhom"].ToString().Trim();
            }
            else if (i == dtNhom.Rows.Count)
            {
                header = mau == "VND" ? (lang.Equals("V") ? "TỔNG CỘNG" : "TOTAL") : (lang.Equals("V") ? "TỔNG CỘNG n.tệ" : "TOTAL FC");
                col = mau == "VND" ? "tc" : "tc_nt";
            }
            else
                col = null;
        }
       
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {

            // PDF export passes an empty string and this window's native handle to
            // GridSearch.V_XuatPdf; unlike the other buttons, the window stays open.
            IntPtr h = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, h);
        }
    }
}
