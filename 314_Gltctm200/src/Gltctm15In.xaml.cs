/*
 * Previews, prints and exports a multi-page financial statement report whose data sits in DsPrint
 * and in the shared StartUp state. Form_Loaded adds the tbHeader and tbColumn tables to DsPrint.
 * The preview and print buttons read the language from the active grid record and call Xem. Xem
 * either sends the full report list from StartUp.TT200Gltctm in one call or walks a page range,
 * rebuilding the VONCSH column tables through GetDataTableVONCSH before any page named VONCSH. The
 * Excel path is static: FilteData copies the filtered rows of each page's grids in StartUp.dgw
 * into tables named P{page}_{index}, and Export writes one worksheet per page from them, reading
 * the language from the shared static lan field.
 */
using Microsoft.Win32;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using System;
		using System.Collections;
		using System.Collections.Generic;
		using System.Windows.Controls;
		using SmReport;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.IO;
using System.Linq;
using System.Drawing;
using Infragistics.Excel;

namespace Gltctm200
{	
	/// <summary>
	/// Báo cáo Gltctm15In.
	/// </summary>
	public partial class Gltctm15In : Form
	{
        /// <summary>
        /// Language code, V or E. It is static, so every instance and the static Export share it.
        /// The buttons set it from the active record's lan cell: only the exact text Việt maps to
        /// V, and anything else maps to E.
        /// </summary>
        static string lan = "V";
        /// <summary>
        /// Default report group name. The constructor replaces it with the trimmed rep_file value
        /// from StartUp.drCommandInfo.
        /// </summary>
        string rep_file = "TT200GLTCTM";
        /// <summary>
        /// Holds every table the report paths use. Form_Loaded adds tbHeader and tbColumn, and
        /// GetDataTableVONCSH adds tbColumn0, tbColumn1 and so on. Dmtk, VONCSH and tblInfo are
        /// read from it but never created here, so they must already be present before Xem runs.
        /// </summary>
        public DataSet DsPrint = new DataSet();
        /// <summary>
        /// Guard flag for the double-click preview handler. It is true from the start of a
        /// double-click preview until the dispatcher clears it at background priority.
        /// </summary>
        bool isdoubleclick = false;

        #region Khai báo thuộc tính
        /// <summary>
        /// Assigned only when Form_Loaded creates the tables. The rest of the class reaches them by
        /// name through DsPrint, so these fields stay null if DsPrint already held tables with
        /// those names.
        /// </summary>
        public DataTable tbHeader, tbColumn;
        /// <summary>
        /// Print mode as text. "1" sends the combined report list in one call, and any other value
        /// prints a page range. The metadata default is "2", but the constructor overwrites it from
        /// StartUp.Kieu_In.
        /// </summary>
        public static readonly DependencyProperty Kieu_InProperty = DependencyProperty.Register("Kieu_In", typeof(string), typeof(Gltctm15In),
            new UIPropertyMetadata("2", OnKieuInChanged));

        /// <summary>
        /// Start page, default 1. Xem takes its page range from the txtTrang1 and txtTrang2 boxes,
        /// not from this property or Trang2.
        /// </summary>
        public static readonly DependencyProperty Trang1Property = DependencyProperty.Register("Trang1", typeof(int), typeof(Gltctm15In),
            new UIPropertyMetadata(1));

        public static readonly DependencyProperty Trang2Property = DependencyProperty.Register("Trang2", typeof(int), typeof(Gltctm15In),
            new UIPropertyMetadata(1));
        #endregion

		public Gltctm15In()
		{
			// Must come first, because GridSearch and the text boxes are created by
			// InitializeComponent and are used in the lines below.
			InitializeComponent();
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            // Chained assignment: the trimmed command value goes into both the rep_file field and
            // the grid's ReportGroupName.
            GridSearch.ReportGroupName = rep_file = StartUp.drCommandInfo["rep_file"].ToString().Trim();
            // Copies the shared print mode into the dependency property. Xem writes the mode back
            // to StartUp.Kieu_In, so a later instance's constructor starts with the mode last used
            // here.
            Kieu_In = StartUp.Kieu_In;
		}

        /// <summary>
        /// Connects the grid to DsPrint and adds the two fixed-schema tables only when they are
        /// absent. A second Loaded event therefore does not try to add a duplicate table name,
        /// which DataSet.Tables.Add rejects.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = DsPrint;
            // A double-click on a report in the grid runs the same path as the preview button.
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            txtKieuIn.Text = Kieu_In;

            //tbHeader.
            if (DsPrint.Tables.IndexOf("tbHeader") == -1)
            {
                // Sixteen text columns: header1-8 are filled from ten_tk and headerEN1-8 from
                // ten_tk2. There is one pair per value column of an eight-account group.
                tbHeader = new DataTable("tbHeader");
                tbHeader.Columns.Add("header1");
                tbHeader.Columns.Add("header2");
                tbHeader.Columns.Add("header3");
                tbHeader.Columns.Add("header4");
                tbHeader.Columns.Add("header5");
                tbHeader.Columns.Add("header6");
                tbHeader.Columns.Add("header7");
                tbHeader.Columns.Add("header8");
                tbHeader.Columns.Add("headerEN1");
                tbHeader.Columns.Add("headerEN2");
                tbHeader.Columns.Add("headerEN3");
                tbHeader.Columns.Add("headerEN4");
                tbHeader.Columns.Add("headerEN5");
                tbHeader.Columns.Add("headerEN6");
                tbHeader.Columns.Add("headerEN7");
                tbHeader.Columns.Add("headerEN8");
                DsPrint.Tables.Add(tbHeader);
            }
            //tbColumn.
            if (DsPrint.Tables.IndexOf("tbColumn") == -1)
            {
                // Row layout for one group of the VONCSH data: a bold flag, the two description
                // texts chi_tieu and chi_tieu2, and eight decimal value slots, one per account in
                // a group of eight.
                tbColumn = new DataTable("tbColumn");
                tbColumn.Columns.Add("bold", typeof(int));
                tbColumn.Columns.Add("chi_tieu");
                tbColumn.Columns.Add("chi_tieu2");
                tbColumn.Columns.Add("Column1", typeof(decimal));
                tbColumn.Columns.Add("Column2", typeof(decimal));
                tbColumn.Columns.Add("Column3", typeof(decimal));
                tbColumn.Columns.Add("Column4", typeof(decimal));
                tbColumn.Columns.Add("Column5", typeof(decimal));
                tbColumn.Columns.Add("Column6", typeof(decimal));
                tbColumn.Columns.Add("Column7", typeof(decimal));
                tbColumn.Columns.Add("Column8", typeof(decimal));
                DsPrint.Tables.Add(tbColumn);
            }
        }

        void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!isdoubleclick)
            {
                // Set before btnxem_Click runs, so a further double-click that arrives while the
                // preview is still running is ignored.
                isdoubleclick = true;
                btnxem_Click(null, null);
                // Cleared at Background priority, which the dispatcher runs only after
                // higher-priority queued work such as input. Double-click events already queued
                // during the preview therefore still find the flag set and are dropped.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { isdoubleclick = false; }));
            }
        }

        #region Form_KeyDown
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window without previewing or printing, the same as the exit
            // button.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
        #endregion

        #region btnthoat_Click
        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        /// <summary>
        /// Splits every row of Dmtk into groups of eight accounts. For each group it fills the
        /// single tbHeader row with the group's headings, refills tbColumn with the matching value
        /// columns of VONCSH, and then previews or prints subreportname against table_name, once
        /// per group. Unlike GetDataTableVONCSH, it does not check that the A column of each
        /// account exists in VONCSH, so an account without one makes the ToTable call throw.
        /// </summary>
        void XemVONCSH(bool isPreview, string subreportname, string table_name)
        {
            int n = 0;
            DataTable dtmtk = new DataTable("Dmtk");
            // Select() without a filter returns all rows. CopyToDataTable throws on an empty
            // array, hence the length check; with no rows n stays 0 and the group loop does not
            // run at all.
            DataRow[] row = DsPrint.Tables["Dmtk"].Select();
            if (row.Length > 0) dtmtk = row.CopyToDataTable();
            n = dtmtk.Rows.Count;
            // p counts full groups of eight and d the leftover accounts, so the loop runs p times,
            // plus once more when d > 0. Example: 19 accounts give p = 2 and d = 3, so there are
            // three groups covering rows 0-7, 8-15 and 16-18.
            int p = n / 8;
            int d = n % 8;
            //
            string column1 = "";
            string column2 = "";
            string column3 = "";
            string column4 = "";
            string column5 = "";
            string column6 = "";
            string column7 = "";
            string column8 = "";
            string header1 = "";
            string header2 = "";
            string header3 = "";
            string header4 = "";
            string header5 = "";
            string header6 = "";
            string header7 = "";
            string header8 = "";
            string header1_en = "";
            string header2_en = "";
            string header3_en = "";
            string header4_en = "";
            string header5_en = "";
            string header6_en = "";
            string header7_en = "";
            string header8_en = "";
            for (int j = 0; j < p + (d > 0 ? 1 : 0); j++)
            {
                // Slot one of group j is row 8j, and slot k is row 8j + k - 1. Whatever its tk,
                // the last account overall is read from column T_A instead of "A" plus its tk.
                // With 19 accounts that is row 18, slot three of group 2. Slots past the end get a
                // null column name.
                if (8 * j < dtmtk.Rows.Count)
                {
                    header1 = dtmtk.Rows[8 * j]["ten_tk"].ToString().Trim();
                    header1_en = dtmtk.Rows[8 * j]["ten_tk2"].ToString().Trim();
                    if (8 * j == dtmtk.Rows.Count - 1)
                        column1 = "T_A";
                    else
                        column1 = "A" + dtmtk.Rows[8 * j]["tk"].ToString().Trim();
                }
                else
                {
                    header1 = "";
                    header1_en = "";
                    column1 = null;
                }

                // Slots two to eight repeat the same rule with offsets 1 to 7. Only a partial last
                // group has null slots, and they always form a trailing run after the last
                // account.
                if (8 * j + 1 < dtmtk.Rows.Count)
                {
                    header2 = dtmtk.Rows[8 * j + 1]["ten_tk"].ToString().Trim();
                    header2_en = dtmtk.Rows[8 * j + 1]["ten_tk2"].ToString().Trim();
                    if (8 * j + 1 == dtmtk.Rows.Count - 1)
                        column2 = "T_A";
                    else
                        column2 = "A" + dtmtk.Rows[8 * j + 1]["tk"].ToString().Trim();
                }
                else
                {
                    header2 = "";
                    header2_en = "";
                    column2 = null;
                }

                if (8 * j + 2 < dtmtk.Rows.Count)
                {
                    header3 = dtmtk.Rows[8 * j + 2]["ten_tk"].ToString().Trim();
                    header3_en = dtmtk.Rows[8 * j + 2]["ten_tk2"].ToString().Trim();
                    if (8 * j + 2 == dtmtk.Rows.Count - 1)
                        column3 = "T_A";
                    else
                        column3 = "A" + dtmtk.Rows[8 * j + 2]["tk"].ToString().Trim();
                }
                else
                {
                    header3 = "";
                    header3_en = "";
                    column3 = null;
                }

                if (8 * j + 3 < dtmtk.Rows.Count)
                {
                    header4 = dtmtk.Rows[8 * j + 3]["ten_tk"].ToString().Trim();
                    header4_en = dtmtk.Rows[8 * j + 3]["ten_tk2"].ToString().Trim();
                    if (8 * j + 3 == dtmtk.Rows.Count - 1)
                        column4 = "T_A";
                    else
                        column4 = "A" + dtmtk.Rows[8 * j + 3]["tk"].ToString().Trim();
                }
                else
                {
                    header4 = "";
                    header4_en = "";
                    column4 = null;
                }

                if (8 * j + 4 < dtmtk.Rows.Count)
                {
                    header5 = dtmtk.Rows[8 * j + 4]["ten_tk"].ToString().Trim();
                    header5_en = dtmtk.Rows[8 * j + 4]["ten_tk2"].ToString().Trim();
                    if (8 * j + 4 == dtmtk.Rows.Count - 1)
                        column5 = "T_A";
                    else
                        column5 = "A" + dtmtk.Rows[8 * j + 4]["tk"].ToString().Trim();
                }
                else
                {
                    header5 = "";
                    header5_en = "";
                    column5 = null;
                }

                if (8 * j + 5 < dtmtk.Rows.Count)
                {
                    header6 = dtmtk.Rows[8 * j + 5]["ten_tk"].ToString().Trim();
                    header6_en = dtmtk.Rows[8 * j + 5]["ten_tk2"].ToString().Trim();
                    if (8 * j + 5 == dtmtk.Rows.Count - 1)
                        column6 = "T_A";
                    else
                        column6 = "A" + dtmtk.Rows[8 * j + 5]["tk"].ToString().Trim();
                }
                else
                {
                    header6 = "";
                    header6_en = "";
                    column6 = null;
                }

                if (8 * j + 6 < dtmtk.Rows.Count)
                {
                    header7 = dtmtk.Rows[8 * j + 6]["ten_tk"].ToString().Trim();
                    header7_en = dtmtk.Rows[8 * j + 6]["ten_tk2"].ToString().Trim();
                    if (8 * j + 6 == dtmtk.Rows.Count - 1)
                        column7 = "T_A";
                    else
                        column7 = "A" + dtmtk.Rows[8 * j + 6]["tk"].ToString().Trim();
                }
                else
                {
                    header7 = "";
                    header7_en = "";
                    column7 = null;
                }

                if (8 * j + 7 < dtmtk.Rows.Count)
                {
                    header8 = dtmtk.Rows[8 * j + 7]["ten_tk"].ToString().Trim();
                    header8_en = dtmtk.Rows[8 * j + 7]["ten_tk2"].ToString().Trim();
                    if (8 * j + 7 == dtmtk.Rows.Count - 1)
                        column8 = "T_A";
                    else
                        column8 = "A" + dtmtk.Rows[8 * j + 7]["tk"].ToString().Trim();
                }
                else
                {
                    header8 = "";
                    header8_en = "";
                    column8 = null;
                }

                // Cleared first so that tbHeader holds exactly one row, the headings of the
                // current group. The group is sent to the report before the next iteration
                // overwrites that row.
                DsPrint.Tables["tbHeader"].Clear();
                DataRow rd = DsPrint.Tables["tbHeader"].NewRow();
                rd["header1"] = header1.Trim();
                rd["header2"] = header2.Trim();
                rd["header3"] = header3.Trim();
                rd["header4"] = header4.Trim();
                rd["header5"] = header5.Trim();
                rd["header6"] = header6.Trim();
                rd["header7"] = header7.Trim();
                rd["header8"] = header8.Trim();
                rd["headerEN1"] = header1_en.Trim();
                rd["headerEN2"] = header2_en.Trim();
                rd["headerEN3"] = header3_en.Trim();
                rd["headerEN4"] = header4_en.Trim();
                rd["headerEN5"] = header5_en.Trim();
                rd["headerEN6"] = header6_en.Trim();
                rd["headerEN7"] = header7_en.Trim();
                rd["headerEN8"] = header8_en.Trim();
                DsPrint.Tables["tbHeader"].Rows.Add(rd);

                // tbColumn is rebuilt from scratch for every group, so rows never carry over
                // between groups.
                DsPrint.Tables["tbColumn"].Clear();
                DataTable tbview = new DataTable();
                // Because null slots only trail, the first null decides how many account columns
                // to pass, and the cascade passes exactly the non-null names. The true argument
                // keeps distinct rows only; ma_so is included, so lines that differ only in ma_so
                // stay separate.
                if (column1 == null) tbview = DsPrint.Tables["VONCSH"].DefaultView.ToTable(true, "ma_so", "bold", "chi_tieu", "chi_tieu2").Copy();
                else
                    if (column2 == null)
                    tbview = DsPrint.Tables["VONCSH"].DefaultView.ToTable(true, "ma_so", "bold", "chi_tieu", "chi_tieu2", column1).Copy();
                else
                             if (column3 == null)
                    tbview = DsPrint.Tables["VONCSH"].DefaultView.ToTable(true, "ma_so", "bold", "chi_tieu", "chi_tieu2", column1, column2).Copy();
                else
                                 if (column4 == null)
                    tbview = DsPrint.Tables["VONCSH"].DefaultView.ToTable(true, "ma_so", "bold", "chi_tieu", "chi_tieu2", column1, column2, column3).Copy();
                else
                                     if (column5 == null)
                    tbview = DsPrint.Tables["VONCSH"].DefaultView.ToTable(true, "ma_so", "bold", "chi_tieu", "chi_tieu2", column1, column2, column3, column4).Copy();
                else
                                         if (column6 == null)
                    tbview = DsPrint.Tables["VONCSH"].DefaultView.ToTable(true, "ma_so", "bold", "chi_tieu", "chi_tieu2", column1, column2, column3, column4, column5).Copy();
                else
                                             if (column7 == null)
                    tbview = DsPrint.Tables["VONCSH"].DefaultView.ToTable(true, "ma_so", "bold", "chi_tieu", "chi_tieu2", column1, column2, column3, column4, column5, column6).Copy();
                else
                                                 if (column8 == null)
                    tbview = DsPrint.Tables["VONCSH"].DefaultView.ToTable(true, "ma_so", "bold", "chi_tieu", "chi_tieu2", column1, column2, column3, column4, column5, column6, column7).Copy();
                else
                    tbview = DsPrint.Tables["VONCSH"].DefaultView.ToTable(true, "ma_so", "bold", "chi_tieu", "chi_tieu2", column1, column2, column3, column4, column5, column6, column7, column8).Copy();

                // Each distinct row is copied into the fixed Column1-8 slots by slot position.
                // Slots whose column name is null are left as DBNull.
                foreach (DataRow r in tbview.Rows)
                {
                    rd = DsPrint.Tables["tbColumn"].NewRow();
                    rd["bold"] = r["bold"];
                    rd["chi_tieu"] = r["chi_tieu"];
                    rd["chi_tieu2"] = r["chi_tieu2"];
                    if (column1 != null) rd["Column1"] = r[column1];
                    if (column2 != null) rd["Column2"] = r[column2];
                    if (column3 != null) rd["Column3"] = r[column3];
                    if (column4 != null) rd["Column4"] = r[column4];
                    if (column5 != null) rd["Column5"] = r[column5];
                    if (column6 != null) rd["Column6"] = r[column6];
                    if (column7 != null) rd["Column7"] = r[column7];
                    if (column8 != null) rd["Column8"] = r[column8];
                    DsPrint.Tables["tbColumn"].Rows.Add(rd);
                }
                // Called once per group, so n accounts produce n / 8 rounded up previews or
                // prints; 19 accounts give three.
                if (isPreview) GridSearch.V_Xem(false, subreportname, table_name, "ReportFooterBand");
                else GridSearch.V_In(1, false, subreportname, table_name, "ReportFooterBand");
            }
        }

        /// <summary>
        /// Runs the chosen print mode and closes the window afterwards in either mode. Mode "1"
        /// concatenates every report and page name in StartUp.TT200Gltctm and sends them in one
        /// call. Any other mode walks pages tutrang to dentrang one call at a time, looking each
        /// page up by its page_order key.
        /// </summary>
        void Xem(bool isPreview,int tutrang, int dentrang)
        {
            // Stores the mode in the shared state and in row 0 of tblInfo. That row must exist, so
            // the mode travels inside the same data set the report calls use.
            StartUp.Kieu_In = Kieu_In;
            DsPrint.Tables["tblInfo"].Rows[0]["kieu_in"] = Kieu_In;

            if (Kieu_In == "1")
            {
                // Rebuilds the tbColumnN tables from the current VONCSH data before the combined
                // call.
                GetDataTableVONCSH("VONCSH");
                string report = "";
                string page = "";
                // Builds two parallel |-separated lists. For example, rows (R1, P1) and (R2, P2)
                // give report "R1|R2|TT200GLTCTMSign" and page "P1|P2", so the report list has one
                // more entry. Substring(1) drops the leading |. With no rows both strings are
                // empty and Substring(1) throws.
                for (int i = 0; i < StartUp.TT200Gltctm.Rows.Count; i++)
                {
                    report = report + "|" + StartUp.TT200Gltctm.Rows[i]["report"].ToString().Trim();
                    page = page + "|" + StartUp.TT200Gltctm.Rows[i]["page"].ToString().Trim();
                }
                report = report.Substring(1) + "|TT200GLTCTMSign";
                page = page.Substring(1);
                if (isPreview) GridSearch.V_Xem(false, report, page, "ReportFooterBand");
                else GridSearch.V_In(1, false, report, page, "ReportFooterBand");
            }
            else
            {
                // The print timestamp is written only in page-range mode, using the short date of
                // the current culture and a 24-hour time.
                DsPrint.Tables["tblInfo"].Rows[0]["ngay_gio_in"] = DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToString("HH:mm:ss");

                // A reversed range is swapped, so 5 to 2 prints pages 2, 3, 4 and 5 in ascending
                // order.
                if (tutrang > dentrang)
                {
                    int tam = tutrang;
                    tutrang = dentrang;
                    dentrang = tam;
                }

                for (int i = tutrang; i <= dentrang; i++)
                {
                    // The page number becomes a page_order key padded to two digits: 3 gives "P03"
                    // and 12 gives "P12". A page with no matching row, or with more than one, is
                    // skipped without notice.
                    string page_order = "P" + i.ToString().PadLeft(2, '0');
                    DataRow[] row = StartUp.TT200Gltctm.Select("page_order = '" + page_order + "'");
                    if (row.Length == 1)
                    {
                        string report = row[0]["report"].ToString().Trim();
                        string page = row[0]["page"].ToString().Trim();

                        // The VONCSH tables are rebuilt from current DsPrint data right before
                        // that page is sent.
                        if (page == "VONCSH")
                        {
                            GetDataTableVONCSH("VONCSH");
                        }

                        // The first argument is true for every page except dentrang, so only the
                        // final call of the run passes false.
                        if (isPreview) GridSearch.V_Xem(!(i == dentrang), report, page, "ReportFooterBand");
                        else GridSearch.V_In(1, !(i == dentrang), report, page, "ReportFooterBand");
                    }
                }
            }

            // The window closes even after a preview, so another preview requires opening the form
            // again.
            this.Close();
        }

        #region btnxem_Click
        /// <summary>
        /// Requires an active record in the report grid; without one it returns and nothing
        /// happens. The record's lan cell sets the language, and the page range comes from the two
        /// numeric boxes cast to int.
        /// </summary>
        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            DataRecord record = GridSearch.XGReport.ActiveRecord as DataRecord;
            if (record == null) return;
            lan = record.Cells["lan"].Value.ToString().Trim();
            lan = (lan.Equals("Việt") ? "V" : "E");
            Xem(true, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }
        #endregion
        #region btnin_Click
        /// <summary>
        /// Identical to the preview handler except that Xem receives false and prints instead of
        /// previewing.
        /// </summary>
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            DataRecord record = GridSearch.XGReport.ActiveRecord as DataRecord;
            if (record == null) return;
            lan = record.Cells["lan"].Value.ToString().Trim();
            lan = (lan.Equals("Việt") ? "V" : "E");
            Xem(false, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Wraps Kieu_InProperty. The value is compared as text everywhere, so only the exact
        /// string "1" selects the combined mode.
        /// </summary>
        public string Kieu_In
        {
            get { return (string)GetValue(Kieu_InProperty); }
            set { SetValue(Kieu_InProperty, value); }
        }

        private static void OnKieuInChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void txtKieuIn_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box becomes "1" when focus leaves it, so a blank mode never reaches Kieu_In
            // through this box.
            if (txtKieuIn.Text.Trim().Length == 0) txtKieuIn.Text = "1";
            Kieu_In = txtKieuIn.Text.ToString();
        }

        public int Trang1
        {
            get { return (int)GetValue(Trang1Property); }
            set { SetValue(Trang1Property, value); }
        }
        public int Trang2
        {
            get { return (int)GetValue(Trang2Property); }
            set { SetValue(Trang2Property, value); }
        }
        #endregion

        private void txtKieuIn_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The page boxes are enabled only for mode "2", although Xem treats every value other
            // than "1" as a page range. With any other value the boxes stay disabled but keep
            // their last numbers.
            txtTrang1.IsEnabled = (txtKieuIn.Text.Trim() == "2");
            txtTrang2.IsEnabled = (txtKieuIn.Text.Trim() == "2");
        }


        private void txtTrang2_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus lets a typed number replace the old page number instead of
            // being appended to it.
            txtTrang2.SelectAll();
        }

        private void txtTrang1_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTrang1.SelectAll();
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            // Only when the start box reads exactly "23" are the tbColumnN tables rebuilt before
            // exporting. Export itself builds its sheets from the grids in StartUp.dgw, not from
            // DsPrint.
            if (txtTrang1.Text.Trim() == "23") GetDataTableVONCSH("VONCSH");

            Export(GridSearch.XGReport.ActiveRecord as DataRecord, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }


        #region Export
        /// <summary>
        /// Builds all page tables first, then asks for a file name, then writes sheets P01, P02 and
        /// so on for pages trang1 to trang2. Each sheet holds its page's grids stacked vertically:
        /// one heading row per grid, followed by that grid's rows flagged ket_xuat 1. Any
        /// exception, including one from FilteData before the dialog appears, goes to
        /// ErrorLog.CatchMessage instead of to the caller.
        /// </summary>
        public static void Export(DataRecord record, int trang1, int trang2)
        {
            try
            {
                DataSet tb1 = FilteData(trang1, trang2);
                // With no record the language falls back to Việt, which maps to V. This also
                // overwrites the static lan that the buttons set.
                lan = "Việt";
                if (record != null) lan = record.Cells["lan"].Value.ToString().Trim();
                lan = (lan.Equals("Việt") ? "V" : "E");
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".xls";
                saveFileDialog.Filter = "Excel files (*.xls)|*.xls";
                saveFileDialog.Title = "Export Excel File To";
                // The default name ends with the short date with each / replaced by _, because /
                // cannot appear in a Windows file name.
                saveFileDialog.FileName = string.Format("Ban thuyet minh bao cao tai chinh(TT200)({0})", DateTime.Now.ToShortDateString().Replace("/", "_"));

                if (saveFileDialog.ShowDialog() == true)
                {
                    if (string.IsNullOrEmpty(saveFileDialog.FileName)) return;

                    {
                        Workbook workbook = new Workbook();
                        Worksheet worksheet = null;

                        // Pages are 1-based and StartUp.dgw is 0-based, so page p uses dgw[p - 1].
                        // A trang1 below 1, or a trang2 past the array length, throws into the
                        // catch. If trang1 > trang2 no sheet is added, and ElementAt(0) below
                        // throws instead.
                        for (int p = trang1; p <= trang2; p++)
                        {
                            string p1 = string.Format("P{0:00}", p);
                            worksheet = workbook.Worksheets.Add(p1);

                            //All Xgrid controld
                            int numrow = 0;
                            // numrow is the next free row of the sheet. It is shared by every grid
                            // of the page, so each grid's block starts right after the previous
                            // one.
                            for (int i = 0; i < StartUp.dgw[p - 1].Length; i++)
                            {
                                XamDataGrid dg = StartUp.dgw[p - 1][i];
                                for (int col = 0; col < dg.FieldLayouts[0].Fields.Count; col++)
                                {
                                    // The column width is the field width times 40, or 4550 when
                                    // the field has none. A column only ever widens, so with
                                    // several grids on one sheet each column ends at the widest
                                    // value any grid asked for.
                                    var width = dg.FieldLayouts[0].Fields[col].Width;

                                    int znWidth = 0;
                                    if (width != null)
                                        znWidth = int.Parse(width.ToString()) * 40;
                                    else znWidth = 50 * 91; // mặc định 4550;

                                    string colIndx = dg.FieldLayouts[0].Fields[col].Name.ToString();

                                    worksheet.Rows[numrow].Cells[col].CellFormat.WrapText = ExcelDefaultableBoolean.True;
                                    worksheet.Rows[numrow].Cells[col].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                    worksheet.Rows[numrow].Cells[col].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                                    // Page 1 headings get the bold centred format but no label
                                    // text, and its tables begin with the header block FilteData
                                    // inserts. Other pages write the field labels on a filled
                                    // background.
                                    if (p != 1)
                                    {
                                        worksheet.Rows[numrow].Cells[col].CellFormat.FillPatternForegroundColor = Color.FromArgb(224, 242, 224);

                                        worksheet.Rows[numrow].Cells[col].Value = dg.FieldLayouts[0].Fields[col].Label;
                                    }

                                    if (znWidth > worksheet.Columns[col].Width)
                                        worksheet.Columns[col].Width = znWidth;

                                    // Helper columns are hidden rather than skipped, so sheet
                                    // column indexes stay equal to field indexes.
                                    if (colIndx.Equals("bac_ct") || colIndx.Equals("stt") || colIndx.Equals("ma_so")
                                        || colIndx.Equals("bold") || colIndx.Equals("kind") || colIndx.Equals("ma_so0"))
                                        worksheet.Columns[col].Hidden = true;

                                    // Only one description column stays visible: chi_tieu when lan
                                    // is V and chi_tieu2 when it is E.
                                    if (colIndx.Equals("chi_tieu")) worksheet.Columns[col].Hidden = (lan.Equals("E"));
                                    if (colIndx.Equals("chi_tieu2")) worksheet.Columns[col].Hidden = (lan.Equals("V"));
                                }
                                // Moves past the heading row, which is consumed even on page 1
                                // where it stays blank.
                                numrow++;

                                #region Export Detail

                                // Uses the same naming scheme as FilteData: page 3, grid 1 gives
                                // "P03_01".
                                DataTable dtgridpage = tb1.Tables[p1 + string.Format("_{0:00}", i)];

                                foreach (DataRow x in dtgridpage.Rows)
                                {
                                    // Rows whose ket_xuat text is not exactly "1", including null,
                                    // are left out of the sheet.
                                    if (x["ket_xuat"].ToString().Equals("1"))
                                    {
                                        for (int col = 0; col < dtgridpage.Columns.Count; col++)
                                        {
                                            // Field col and table column col are the same field
                                            // while field names are unique, because FilteData
                                            // added the columns in field order. The field Tag
                                            // chooses the number format.
                                            object tag = dg.FieldLayouts[0].Fields[col].Tag;
                                            if (tag != null)
                                                worksheet.Rows[numrow].Cells[col].CellFormat.FormatString = GetFormatString(tag);

                                            worksheet.Rows[numrow].Cells[col].Value = x[col];
                                            worksheet.Rows[numrow].Cells[col].CellFormat.WrapText = ExcelDefaultableBoolean.True;
                                            // bold is compared as text, so both a numeric 1 and
                                            // the string "1" make the whole row bold.
                                            if (x["bold"].ToString().Trim() == "1")
                                            {
                                                worksheet.Rows[numrow].Cells[col].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                                            }
                                            if (p == 1)
                                            {
                                                // On page 1, the row with stt 10000 (the title row
                                                // FilteData adds) is rewritten as a formatted
                                                // string, so its full text can be bold with font
                                                // height 300 and centred. Empty cells of that row
                                                // keep their plain value.
                                                if (x["stt"].ToString().Trim() == "10000")
                                                {
                                                    if (x[col].ToString().Length > 0)
                                                    {
                                                        FormattedString formattedString = new FormattedString(x[col].ToString());
                                                        worksheet.Rows[numrow].Cells[col].Value = formattedString;
                                                        FormattedStringFont formattedStringFont = formattedString.GetFont(0, x[col].ToString().Length);
                                                        formattedStringFont.Bold = ExcelDefaultableBoolean.True;
                                                        formattedStringFont.Height = 300;

                                                        worksheet.Rows[numrow].Cells[col].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                                    }
                                                }
                                                // The two period rows that FilteData marks with stt
                                                // 10001 are centred.
                                                if (x["stt"].ToString().Trim() == "10001")
                                                {
                                                    worksheet.Rows[numrow].Cells[col].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                                }
                                            }
                                        }
                                        // Only exported rows advance numrow, so skipped rows leave
                                        // no blank lines in the sheet.
                                        numrow++;
                                    }
                                }
                                #endregion
                                // Freeze the header rows in scrollable area
                                worksheet.DisplayOptions.PanesAreFrozen = true;
                                // Pages 1, 2 and 8 set PanesAreFrozen without a frozen row or
                                // column count here. Every other page freezes one row and the
                                // first four columns. This runs after each grid, so the settings
                                // from the last grid's pass are the ones that remain.
                                switch (p)
                                {
                                    case 1:
                                    case 2:
                                    case 8:
                                        break;
                                    default:
                                        worksheet.DisplayOptions.FrozenPaneSettings.FrozenRows = 1;
                                        worksheet.DisplayOptions.FrozenPaneSettings.FrozenColumns = 4;
                                        break;
                                }
                            }
                        }

                        // Makes the workbook open on its first sheet.
                        workbook.WindowOptions.SelectedWorksheet = workbook.Worksheets.ElementAt(0);

                        // Excel File
                        workbook.Save(saveFileDialog.FileName);
                        // Hands the saved file to the shell, which opens it with the program
                        // associated with .xls. A failure here reaches the catch after the file
                        // has already been saved.
                        System.Diagnostics.Process.Start(saveFileDialog.FileName);
                    }
                }
            }
            catch (Exception oExp)
            {
                ErrorLog.CatchMessage(oExp);
            }
        }

        /// <summary>
        /// Maps a field Tag to "NUM" for the three tags M_IP_SL, M_IP_TIEN and M_IP_TIEN_NT.
        /// FilteData uses this to type those columns as double and all others as string. A null or
        /// any other tag gives an empty string.
        /// </summary>
        public static string GetDataType(object id)
        {
            if (id == null) return "";
            switch (id.ToString())
            {
                case "M_IP_SL":
                    return "NUM";
                case "M_IP_TIEN":
                    return "NUM";
                case "M_IP_TIEN_NT":
                    return "NUM";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the Excel number format for a field Tag. M_IP_TIEN uses a fixed three-section
        /// format: 1234567 shows as 1,234,567, -1500 as (1,500) and zero as 0. The other two tags
        /// take their formats from StartUp settings, and unknown tags give an empty format.
        /// </summary>
        public static string GetFormatString(object tag)
        {
            if (tag == null) return "";
            switch (tag.ToString())
            {
                case "M_IP_SL":
                    return StartUp.sIp_sl;
                case "M_IP_TIEN":
                    return "#,#;(#,#);0";
                case "M_IP_TIEN_NT":
                    return StartUp.sIp_tien_nt;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Copies what the grids of pages trang1 to trang2 currently hold into one DataTable per
        /// grid, named P{page}_{index}. Columns follow the field layout order. Only records that
        /// pass the grid's filter are copied. The code writes to columns named bold, ket_xuat,
        /// chi_tieu and chi_tieu2, plus stt on page 1, so those fields must exist or the row writes
        /// throw.
        /// </summary>
        public static DataSet FilteData(int trang1, int trang2)
        {
            DataSet tb1 = new DataSet();

            for (int p = trang1; p <= trang2; p++)
            {
                for (int i = 0; i < StartUp.dgw[p - 1].Length; i++)
                {
                    XamDataGrid XGrid = StartUp.dgw[p - 1][i];
                    DataTable Tb = new DataTable();
                    Tb.TableName = string.Format("P{0:00}", p) + string.Format("_{0:00}", i);

                    // j runs from 1 to Count and reads Fields[j - 1], so every field is visited
                    // once.
                    for (int j = 1; j < XGrid.FieldLayouts[0].Fields.Count + 1; j++)
                    {
                        DataColumn tbCol = new DataColumn();
                        tbCol.ColumnName = XGrid.FieldLayouts[0].Fields[j - 1].Name;
                        // A repeated field name keeps only its first column. Values are copied
                        // into columns by position further down.
                        if (!Tb.Columns.Contains(tbCol.ColumnName))
                        {
                            object tag = XGrid.FieldLayouts[0].Fields[j - 1].Tag;
                            if (GetDataType(tag) == "NUM") tbCol.DataType = typeof(double);
                            else tbCol.DataType = typeof(string);

                            tbCol.Caption = XGrid.FieldLayouts[0].Fields[j - 1].Label.ToString();
                            Tb.Columns.Add(tbCol);
                        }
                    }

                    #region Add header
                    DataRow r1 = null;
                    // Page 1 tables start with eight rows, all flagged ket_xuat 1 so that Export
                    // writes them. They are two rows taken from GetRegInfo, a blank row, the title
                    // with stt 10000, a blank row, the previous and current period lines with stt
                    // 10001, and a final blank row. Every grid on page 1 gets this block.
                    if (p == 1)
                    {
                        r1 = Tb.NewRow();
                        r1["bold"] = 0;
                        r1["ket_xuat"] = 1;
                        // GetRegInfo is called again for each read. When it returns a table, that
                        // table needs at least seven rows: rows 0 and 2 fill this row and rows 4
                        // and 6 fill the next.
                        if (StartupBase.SysObj.GetRegInfo() != null)
                        {
                            r1["chi_tieu"] = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString(); //REG00010- 
                            r1["chi_tieu2"] = StartupBase.SysObj.GetRegInfo().Rows[2]["content"].ToString();
                        }
                        Tb.Rows.Add(r1);

                        r1 = Tb.NewRow();
                        r1["bold"] = 0;
                        r1["ket_xuat"] = 1;
                        if (StartupBase.SysObj.GetRegInfo() != null)
                        {
                            r1["chi_tieu"] = StartupBase.SysObj.GetRegInfo().Rows[4]["content"].ToString(); //REG00011 - Địa chỉ
                            r1["chi_tieu2"] = StartupBase.SysObj.GetRegInfo().Rows[6]["content"].ToString();
                        }
                        Tb.Rows.Add(r1);

                        r1 = Tb.NewRow();
                        r1["ket_xuat"] = 1;
                        Tb.Rows.Add(r1);

                        r1 = Tb.NewRow();
                        r1["stt"] = 10000;
                        r1["ket_xuat"] = 1;
                        r1["bold"] = 1;
                        r1["chi_tieu"] = "BẢN THUYẾT MINH BÁO CÁO TÀI CHÍNH";
                        r1["chi_tieu2"] = "INTERPRETATION OF FINANCIAL STATEMENT";
                        Tb.Rows.Add(r1);

                        r1 = Tb.NewRow();
                        r1["ket_xuat"] = 1;
                        Tb.Rows.Add(r1);

                        r1 = Tb.NewRow();
                        r1["stt"] = 10001;
                        r1["bold"] = 0;
                        r1["ket_xuat"] = 1;
                        // Dates use the current culture's short date format. _ngay_ct3 and
                        // _ngay_ct4 bound the previous period and _ngay_ct1 and _ngay_ct2 the
                        // current one.
                        r1["chi_tieu"] = "KỲ TRƯỚC TỪ NGÀY: " + StartUp._ngay_ct3.ToShortDateString() + " ĐẾN NGÀY: " + StartUp._ngay_ct4.ToShortDateString();
                        r1["chi_tieu2"] = "PREVIOUS PERIOD FROM: " + StartUp._ngay_ct3.ToShortDateString() + " TO: " + StartUp._ngay_ct4.ToShortDateString();
                        Tb.Rows.Add(r1);

                        r1 = Tb.NewRow();
                        r1["stt"] = 10001;
                        r1["ket_xuat"] = 1;
                        r1["bold"] = 0;
                        r1["chi_tieu"] = "KỲ NÀY TỪ NGÀY: " + StartUp._ngay_ct1.ToShortDateString() + " ĐẾN NGÀY: " + StartUp._ngay_ct2.ToShortDateString();
                        r1["chi_tieu2"] = "CURRENT PERIOD FROM: " + StartUp._ngay_ct1.ToShortDateString() + " TO: " + StartUp._ngay_ct2.ToShortDateString();
                        Tb.Rows.Add(r1);

                        r1 = Tb.NewRow();
                        r1["ket_xuat"] = 1;
                        Tb.Rows.Add(r1);

                    }

                    #endregion

                    // Only records that pass the grid's current filter are read, so rows hidden by
                    // a grid filter never reach the export.
                    IEnumerable<DataRecord> filteredRecords = XGrid.RecordManager.GetFilteredInDataRecords();
                    foreach (DataRecord dataRecord in filteredRecords)
                    {
                        DataRowView rowView = dataRecord.DataItem as DataRowView;
                        r1 = Tb.NewRow();
                        // Cell i goes to column i by position; the loop variable is a column index
                        // despite its name. The values line up while the table has exactly one
                        // column per field.
                        for (int row = 0; row < Tb.Columns.Count; row++)
                        {
                            r1[Tb.Columns[row].ColumnName] = dataRecord.Cells[row].Value;
                        }
                        Tb.Rows.Add(r1);

                        // A non-empty noi_dung in the underlying row adds a text-only row straight
                        // after it, flagged for export. The data item must be a DataRowView with a
                        // noi_dung column, or this line throws.
                        if (rowView["noi_dung"].ToString().Trim() != "")
                        {
                            DataRow r3 = Tb.NewRow();
                            r3["chi_tieu"] = rowView["noi_dung"];
                            r3["ket_xuat"] = 1;
                            Tb.Rows.Add(r3);
                        }
                    }
                    // Names combine page and grid index, so no two tables added in one call share
                    // a name.
                    tb1.Tables.Add(Tb);
                }
            }
            return tb1;
        }

        /// <summary>
        /// Builds one table per group of eight accounts, named tbColumn0, tbColumn1 and so on. Each
        /// holds the distinct bold, chi_tieu and chi_tieu2 rows of table_name, that group's account
        /// values in Column1-8, and the group's headings repeated on every row. An account from
        /// Dmtk is kept only when table_name has its A column or its tk is T_A or T_B. The last
        /// kept account is read from column T_A, so table_name must contain T_A whenever any
        /// account is kept.
        /// </summary>
        private void GetDataTableVONCSH(string table_name)
        {
            int n = 0;
            // Clone copies Dmtk's schema without its rows. Kept rows are added through ItemArray
            // because a DataRow cannot belong to two tables at once.
            DataTable Tbtam = DsPrint.Tables["Dmtk"].Clone();
            Tbtam.TableName = "Dmtk";
            DataRow[] row = DsPrint.Tables["Dmtk"].Select();
            foreach (DataRow r in row)
            {
                DataRow rd = r;
                if (DsPrint.Tables[table_name].Columns.Contains("A" + rd["tk"].ToString().Trim())
                    || rd["tk"].ToString().Trim().Equals("T_A") || rd["tk"].ToString().Trim().Equals("T_B"))
                {
                    Tbtam.Rows.Add(rd.ItemArray);
                }
            }

            n = Tbtam.Rows.Count;
            // Same grouping as XemVONCSH: n / 8 groups rounded up. With no kept account the loop
            // does not run, so no tbColumnN table is created or replaced.
            int p = n / 8;
            int d = n % 8;
            //
            string column1 = "";
            string column2 = "";
            string column3 = "";
            string column4 = "";
            string column5 = "";
            string column6 = "";
            string column7 = "";
            string column8 = "";
            string header1 = "";
            string header2 = "";
            string header3 = "";
            string header4 = "";
            string header5 = "";
            string header6 = "";
            string header7 = "";
            string header8 = "";
            string header1_en = "";
            string header2_en = "";
            string header3_en = "";
            string header4_en = "";
            string header5_en = "";
            string header6_en = "";
            string header7_en = "";
            string header8_en = "";
            for (int j = 0; j < p + (d > 0 ? 1 : 0); j++)
            {
                // Slot rules match XemVONCSH: slot k of group j is kept row 8j + k - 1, the last
                // kept row reads column T_A, and slots past the end become null. Example: 10 kept
                // rows give a group 1 of rows 8 and 9, with row 9 in slot 2 reading T_A and slots
                // 3-8 null.
                if (8 * j < Tbtam.Rows.Count)
                {
                    header1 = Tbtam.Rows[8 * j]["ten_tk"].ToString().Trim();
                    header1_en = Tbtam.Rows[8 * j]["ten_tk2"].ToString().Trim();
                    if (8 * j == Tbtam.Rows.Count - 1)
                        column1 = "T_A";
                    else
                        column1 = "A" + Tbtam.Rows[8 * j]["tk"].ToString().Trim();
                }
                else
                {
                    header1 = "";
                    header1_en = "";
                    column1 = null;
                }

                if (8 * j + 1 < Tbtam.Rows.Count)
                {
                    header2 = Tbtam.Rows[8 * j + 1]["ten_tk"].ToString().Trim();
                    header2_en = Tbtam.Rows[8 * j + 1]["ten_tk2"].ToString().Trim();
                    if (8 * j + 1 == Tbtam.Rows.Count - 1)
                        column2 = "T_A";
                    else
                        column2 = "A" + Tbtam.Rows[8 * j + 1]["tk"].ToString().Trim();
                }
                else
                {
                    header2 = "";
                    header2_en = "";
                    column2 = null;
                }

                if (8 * j + 2 < Tbtam.Rows.Count)
                {
                    header3 = Tbtam.Rows[8 * j + 2]["ten_tk"].ToString().Trim();
                    header3_en = Tbtam.Rows[8 * j + 2]["ten_tk2"].ToString().Trim();
                    if (8 * j + 2 == Tbtam.Rows.Count - 1)
                        column3 = "T_A";
                    else
                        column3 = "A" + Tbtam.Rows[8 * j + 2]["tk"].ToString().Trim();
                }
                else
                {
                    header3 = "";
                    header3_en = "";
                    column3 = null;
                }

                if (8 * j + 3 < Tbtam.Rows.Count)
                {
                    header4 = Tbtam.Rows[8 * j + 3]["ten_tk"].ToString().Trim();
                    header4_en = Tbtam.Rows[8 * j + 3]["ten_tk2"].ToString().Trim();
                    if (8 * j + 3 == Tbtam.Rows.Count - 1)
                        column4 = "T_A";
                    else
                        column4 = "A" + Tbtam.Rows[8 * j + 3]["tk"].ToString().Trim();
                }
                else
                {
                    header4 = "";
                    header4_en = "";
                    column4 = null;
                }

                if (8 * j + 4 < Tbtam.Rows.Count)
                {
                    header5 = Tbtam.Rows[8 * j + 4]["ten_tk"].ToString().Trim();
                    header5_en = Tbtam.Rows[8 * j + 4]["ten_tk2"].ToString().Trim();
                    if (8 * j + 4 == Tbtam.Rows.Count - 1)
                        column5 = "T_A";
                    else
                        column5 = "A" + Tbtam.Rows[8 * j + 4]["tk"].ToString().Trim();
                }
                else
                {
                    header5 = "";
                    header5_en = "";
                    column5 = null;
                }

                if (8 * j + 5 < Tbtam.Rows.Count)
                {
                    header6 = Tbtam.Rows[8 * j + 5]["ten_tk"].ToString().Trim();
                    header6_en = Tbtam.Rows[8 * j + 5]["ten_tk2"].ToString().Trim();
                    if (8 * j + 5 == Tbtam.Rows.Count - 1)
                        column6 = "T_A";
                    else
                        column6 = "A" + Tbtam.Rows[8 * j + 5]["tk"].ToString().Trim();
                }
                else
                {
                    header6 = "";
                    header6_en = "";
                    column6 = null;
                }

                if (8 * j + 6 < Tbtam.Rows.Count)
                {
                    header7 = Tbtam.Rows[8 * j + 6]["ten_tk"].ToString().Trim();
                    header7_en = Tbtam.Rows[8 * j + 6]["ten_tk2"].ToString().Trim();
                    if (8 * j + 6 == Tbtam.Rows.Count - 1)
                        column7 = "T_A";
                    else
                        column7 = "A" + Tbtam.Rows[8 * j + 6]["tk"].ToString().Trim();
                }
                else
                {
                    header7 = "";
                    header7_en = "";
                    column7 = null;
                }

                if (8 * j + 7 < Tbtam.Rows.Count)
                {
                    header8 = Tbtam.Rows[8 * j + 7]["ten_tk"].ToString().Trim();
                    header8_en = Tbtam.Rows[8 * j + 7]["ten_tk2"].ToString().Trim();
                    if (8 * j + 7 == Tbtam.Rows.Count - 1)
                        column8 = "T_A";
                    else
                        column8 = "A" + Tbtam.Rows[8 * j + 7]["tk"].ToString().Trim();
                }
                else
                {
                    header8 = "";
                    header8_en = "";
                    column8 = null;
                }

                DataTable tbview = new DataTable();
                // Unlike XemVONCSH, ma_so is not included, so rows that match in bold, both texts
                // and every selected value merge into one.
                if (column1 == null) tbview = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2").Copy();
                else
                    if (column2 == null)
                    tbview = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", column1).Copy();
                else
                             if (column3 == null)
                    tbview = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", column1, column2).Copy();
                else
                                 if (column4 == null)
                    tbview = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", column1, column2, column3).Copy();
                else
                                     if (column5 == null)
                    tbview = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", column1, column2, column3, column4).Copy();
                else
                                         if (column6 == null)
                    tbview = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", column1, column2, column3, column4, column5).Copy();
                else
                                             if (column7 == null)
                    tbview = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", column1, column2, column3, column4, column5, column6).Copy();
                else
                                                 if (column8 == null)
                    tbview = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", column1, column2, column3, column4, column5, column6, column7).Copy();
                else
                    tbview = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", column1, column2, column3, column4, column5, column6, column7, column8).Copy();

                // Copy followed by Clear takes tbColumn's schema without its rows, so Form_Loaded
                // must already have created tbColumn. The sixteen heading columns are added to
                // this copy only.
                DataTable tbadd = DsPrint.Tables["tbColumn"].Copy();
                tbadd.Clear();

                #region add header1-8
                tbadd.Columns.Add("header1");
                tbadd.Columns.Add("header2");
                tbadd.Columns.Add("header3");
                tbadd.Columns.Add("header4");
                tbadd.Columns.Add("header5");
                tbadd.Columns.Add("header6");
                tbadd.Columns.Add("header7");
                tbadd.Columns.Add("header8");
                tbadd.Columns.Add("headerEN1");
                tbadd.Columns.Add("headerEN2");
                tbadd.Columns.Add("headerEN3");
                tbadd.Columns.Add("headerEN4");
                tbadd.Columns.Add("headerEN5");
                tbadd.Columns.Add("headerEN6");
                tbadd.Columns.Add("headerEN7");
                tbadd.Columns.Add("headerEN8");
                #endregion
                tbadd.TableName = "tbColumn" + j;
                // Any existing table with the same name is removed first, because
                // DataSet.Tables.Add rejects a duplicate name.
                if (!(DsPrint.Tables.IndexOf("tbColumn" + j) == -1))
                {
                    DsPrint.Tables.Remove("tbColumn" + j);
                }
                DsPrint.Tables.Add(tbadd);

                foreach (DataRow r in tbview.Rows)
                {
                    DataRow rd = tbadd.NewRow();
                    rd["bold"] = r["bold"];
                    rd["chi_tieu"] = r["chi_tieu"];
                    rd["chi_tieu2"] = r["chi_tieu2"];
                    // A slot's heading and value are written only when the slot holds an account,
                    // so empty slots keep DBNull in both the heading and Column fields.
                    if (column1 != null)
                    {
                        rd["header1"] = header1.Trim();
                        rd["headerEN1"] = header1_en.Trim();
                        rd["Column1"] = r[column1];
                    }
                    if (column2 != null)
                    {
                        rd["header2"] = header2.Trim();
                        rd["headerEN2"] = header2_en.Trim();
                        rd["Column2"] = r[column2];
                    }
                    if (column3 != null)
                    {
                        rd["header3"] = header3.Trim();
                        rd["headerEN3"] = header3_en.Trim();
                        rd["Column3"] = r[column3];
                    }
                    if (column4 != null)
                    {
                        rd["header4"] = header4.Trim();
                        rd["headerEN4"] = header4_en.Trim();
                        rd["Column4"] = r[column4];
                    }
                    if (column5 != null)
                    {
                        rd["header5"] = header5.Trim();
                        rd["headerEN5"] = header5_en.Trim();
                        rd["Column5"] = r[column5];
                    }
                    if (column6 != null)
                    {
                        rd["header6"] = header6.Trim();
                        rd["headerEN6"] = header6_en.Trim();
                        rd["Column6"] = r[column6];
                    }
                    if (column7 != null)
                    {
                        rd["header7"] = header7.Trim();
                        rd["headerEN7"] = header7_en.Trim();
                        rd["Column7"] = r[column7];
                    }
                    if (column8 != null)
                    {
                        rd["header8"] = header8.Trim();
                        rd["headerEN8"] = header8_en.Trim();
                        rd["Column8"] = r[column8];
                    }
                    tbadd.Rows.Add(rd);
                }
            }
        }
        #endregion

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // Passes this window's native handle. WindowInteropHelper returns a zero Handle until
            // the window has been shown.
            var win = new System.Windows.Interop.WindowInteropHelper(this);
            GridSearch.V_XuatPdf(String.Empty, win.Handle);
        }
    }
}
