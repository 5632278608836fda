/*
 * Previews, prints and exports a set of numbered report pages through the GridSearch report
 * control, which is bound to the DsPrint data set. On load, the account list in Dmtk is split into
 * groups of eight value slots for page 11, and one table is built for each group. Preview and
 * print either render everything in one call when Kieu_In is "1", or walk the report pages one at
 * a time while keeping a running start page number in tblInfo. The Excel export copies the grids
 * held in StartUp.dgw into typed tables and writes one worksheet per page. The static lan flag is
 * set from the active record before each output.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Excel = Infragistics.Excel;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors.Events;
using Microsoft.Win32;
using LorlaNor;
using Infragistics.Windows;

namespace Gltctm15
{
    public partial class Gltctm15In : JalroTra.Form
    {
        #region Khai báo biến

        /// <summary>
        /// Output language flag, "V" or "E". It is static, so every window instance and the static
        /// Export share it. Each handler recomputes it from the active record's "lan" cell: the
        /// text "Việt" gives "V", and anything else gives "E".
        /// </summary>
        static string lan = "V";

        /// <summary>
        /// Form_Loaded creates these only when DsPrint does not already hold them. tbHeader carries
        /// one row with eight Vietnamese and eight English slot titles. tbColumn holds the label
        /// columns plus eight decimal value slots for the page-11 layout.
        /// </summary>
        public DataTable tbHeader, tbColumn;
        /// <summary>
        /// The initializer is replaced in the constructor by the command-info rep_file value. Xem
        /// builds each page's report name from this field.
        /// </summary>
        private string rep_file = "QD15GLTCTM";
        /// <summary>
        /// Handed to GridSearch as its data source. Apart from the tables built here, it must
        /// already hold Dmtk, P11 and tblInfo when the P11 builders and Xem run. The DataSet
        /// indexer returns null for a missing name, and the next call on it then throws.
        /// </summary>
        public DataSet DsPrint = new DataSet();
        #endregion

        #region Constructor

        /// <summary>
        /// Binds GridSearch to the shared system object and the report group. It copies Kieu_In
        /// from StartUp, so txtKieuIn starts from the caller's value rather than the property
        /// default "2".
        /// </summary>
        public Gltctm15In()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;
            // The chained assignment stores the same trimmed command-info value in both
            // ReportGroupName and rep_file, so the two always agree.
            GridSearch.ReportGroupName = rep_file = StartUp.drCommandInfo["rep_file"].ToString().Trim();
            Kieu_In = StartUp.Kieu_In;
        }

        #endregion

        /// <summary>
        /// Binds DsPrint, subscribes the double-click preview and shows Kieu_In. The page-11 tables
        /// are created only when absent, so a repeated Loaded neither adds duplicates (Tables.Add
        /// throws on a repeated name) nor wipes existing contents. GetDataTableP11 must run last
        /// because it copies tbColumn's schema.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = DsPrint;
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            txtKieuIn.Text = Kieu_In;

            if (DsPrint.Tables.IndexOf("tbHeader") == -1)
            {
                tbHeader = new DataTable("tbHeader");

                // header1..header8 hold the Vietnamese slot titles and headerEN1..headerEN8 the
                // English ones, one pair for each value slot Column1..Column8.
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


            if (DsPrint.Tables.IndexOf("tbColumn") == -1)
            {
                tbColumn = new DataTable("tbColumn");
                // bold is typed int and the eight ColumnN slots are typed decimal, so values
                // copied in from P11 are converted to those types on assignment.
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
            GetDataTableP11();
        }


        #region Event Handler

        /// <summary>
        /// Previews only the double-clicked report. When Kieu_In is not "1", the page number is the
        /// last two characters of the report name: "QD15GLTCTMP07" gives 7 and calls Xem(true, 7,
        /// 7). int.Parse throws if those two characters are not digits. With Kieu_In "1", Xem
        /// renders the whole set and does not read the page arguments.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Returns without output when no record is active or the active record is not a
            // DataRecord.
            if (!(GridSearch.XGReport.ActiveRecord is DataRecord record)) return;

            lan = record.Cells["lan"].Value.ToString().Trim();
            lan = (lan.Equals("Việt")) ? "V" : "E";
            string s = record.Cells["report"].Value.ToString().Trim();
            int iP = 1;

            if (Kieu_In != "1")
                iP = int.Parse(s.Substring(s.Length - 2, 2));

            Xem(true, iP, iP);
        }

        /// <summary>
        /// Escape closes the window, the same as the exit button.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Renders page 11 in groups of eight accounts. Each group rewrites the single tbHeader row
        /// and the tbColumn rows, then previews or prints at once, so each output call sees one
        /// group and the next group overwrites the shared tables. Example with 10 accounts: 10/8
        /// gives 1 full group and 10%8 leaves 2, so there are two passes. The second pass fills
        /// slots 1 and 2 from rows 8 and 9; row 9 is the last, so it maps to "T_A", and slots 3 to
        /// 8 stay null.
        /// </summary>
        void XemP11(bool isPreview)
        {
            int i = 0;

            DataTable Dmtk = new DataTable("Dmtk");
            // Select() with no filter returns every row. CopyToDataTable throws on an empty array,
            // hence the length check. With no accounts the empty local table is kept, and the
            // group loop below does not run.
            DataRow[] rows = DsPrint.Tables["Dmtk"].Select();
            if (rows.Length > 0)
                Dmtk = rows.CopyToDataTable();

            i = Dmtk.Rows.Count;
            int iRow = i / 8;
            int lastRow = i % 8;

            string a1, a2, a3, a4, a5, a6, a7, a8;
            string ten_tk1, ten_tk2, ten_tk3, ten_tk4, ten_tk5, ten_tk6, ten_tk7, ten_tk8;
            string ten_tk21, ten_tk22, ten_tk23, ten_tk24, ten_tk25, ten_tk26, ten_tk27, ten_tk28;

            // Runs once per full group of eight, plus once more for any remainder; that is, count
            // divided by eight, rounded up.
            for (int j = 0; j < iRow + (lastRow > 0 ? 1 : 0); j++)
            {

                // Each of the eight blocks fills slot k from row 8*j+k. Past the end of Dmtk the
                // titles are empty and the column name is null, which marks the slot as unused
                // further down.
                if (8 * j < Dmtk.Rows.Count)
                {
                    ten_tk1 = Dmtk.Rows[8 * j]["ten_tk"].ToString().Trim();
                    ten_tk21 = Dmtk.Rows[8 * j]["ten_tk2"].ToString().Trim();

                    // The final row of Dmtk is bound to the P11 column "T_A" instead of its own
                    // "A"+tk column, whatever its tk value.
                    if (8 * j == Dmtk.Rows.Count - 1)
                        a1 = "T_A";
                    else
                        a1 = "A" + Dmtk.Rows[8 * j]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk1 = "";
                    ten_tk21 = "";
                    a1 = null;
                }

                if (8 * j + 1 < Dmtk.Rows.Count)
                {
                    ten_tk2 = Dmtk.Rows[8 * j + 1]["ten_tk"].ToString().Trim();
                    ten_tk22 = Dmtk.Rows[8 * j + 1]["ten_tk2"].ToString().Trim();

                    if (8 * j + 1 == Dmtk.Rows.Count - 1)
                        a2 = "T_A";
                    else
                        a2 = "A" + Dmtk.Rows[8 * j + 1]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk2 = "";
                    ten_tk22 = "";
                    a2 = null;
                }


                if (8 * j + 2 < Dmtk.Rows.Count)
                {
                    ten_tk3 = Dmtk.Rows[8 * j + 2]["ten_tk"].ToString().Trim();
                    ten_tk23 = Dmtk.Rows[8 * j + 2]["ten_tk2"].ToString().Trim();

                    if (8 * j + 2 == Dmtk.Rows.Count - 1)
                        a3 = "T_A";
                    else
                        a3 = "A" + Dmtk.Rows[8 * j + 2]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk3 = "";
                    ten_tk23 = "";
                    a3 = null;
                }

                if (8 * j + 3 < Dmtk.Rows.Count)
                {
                    ten_tk4 = Dmtk.Rows[8 * j + 3]["ten_tk"].ToString().Trim();
                    ten_tk24 = Dmtk.Rows[8 * j + 3]["ten_tk2"].ToString().Trim();

                    if (8 * j + 3 == Dmtk.Rows.Count - 1)
                        a4 = "T_A";
                    else
                        a4 = "A" + Dmtk.Rows[8 * j + 3]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk4 = "";
                    ten_tk24 = "";
                    a4 = null;
                }


                if (8 * j + 4 < Dmtk.Rows.Count)
                {
                    ten_tk5 = Dmtk.Rows[8 * j + 4]["ten_tk"].ToString().Trim();
                    ten_tk25 = Dmtk.Rows[8 * j + 4]["ten_tk2"].ToString().Trim();

                    if (8 * j + 4 == Dmtk.Rows.Count - 1)
                        a5 = "T_A";
                    else
                        a5 = "A" + Dmtk.Rows[8 * j + 4]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk5 = "";
                    ten_tk25 = "";
                    a5 = null;
                }


                if (8 * j + 5 < Dmtk.Rows.Count)
                {
                    ten_tk6 = Dmtk.Rows[8 * j + 5]["ten_tk"].ToString().Trim();
                    ten_tk26 = Dmtk.Rows[8 * j + 5]["ten_tk2"].ToString().Trim();

                    if (8 * j + 5 == Dmtk.Rows.Count - 1)
                        a6 = "T_A";
                    else
                        a6 = "A" + Dmtk.Rows[8 * j + 5]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk6 = "";
                    ten_tk26 = "";
                    a6 = null;
                }

                if (8 * j + 6 < Dmtk.Rows.Count)
                {
                    ten_tk7 = Dmtk.Rows[8 * j + 6]["ten_tk"].ToString().Trim();
                    ten_tk27 = Dmtk.Rows[8 * j + 6]["ten_tk2"].ToString().Trim();

                    if (8 * j + 6 == Dmtk.Rows.Count - 1)
                        a7 = "T_A";
                    else
                        a7 = "A" + Dmtk.Rows[8 * j + 6]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk7 = "";
                    ten_tk27 = "";
                    a7 = null;
                }

                if (8 * j + 7 < Dmtk.Rows.Count)
                {
                    ten_tk8 = Dmtk.Rows[8 * j + 7]["ten_tk"].ToString().Trim();
                    ten_tk28 = Dmtk.Rows[8 * j + 7]["ten_tk2"].ToString().Trim();

                    if (8 * j + 7 == Dmtk.Rows.Count - 1)
                        a8 = "T_A";
                    else
                        a8 = "A" + Dmtk.Rows[8 * j + 7]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk8 = "";
                    ten_tk28 = "";
                    a8 = null;
                }

                // Clearing first keeps tbHeader at exactly one row, holding the titles of the
                // current group.
                DsPrint.Tables["tbHeader"].Clear();
                DataRow newrow = DsPrint.Tables["tbHeader"].NewRow();

                // Vietnamese titles are upper-cased here, while the English titles below keep
                // their case.
                newrow["header1"] = ten_tk1.Trim().ToUpper();
                newrow["header2"] = ten_tk2.Trim().ToUpper();
                newrow["header3"] = ten_tk3.Trim().ToUpper();
                newrow["header4"] = ten_tk4.Trim().ToUpper();
                newrow["header5"] = ten_tk5.Trim().ToUpper();
                newrow["header6"] = ten_tk6.Trim().ToUpper();
                newrow["header7"] = ten_tk7.Trim().ToUpper();
                newrow["header8"] = ten_tk8.Trim().ToUpper();

                newrow["headerEN1"] = ten_tk21.Trim();
                newrow["headerEN2"] = ten_tk22.Trim();
                newrow["headerEN3"] = ten_tk23.Trim();
                newrow["headerEN4"] = ten_tk24.Trim();
                newrow["headerEN5"] = ten_tk25.Trim();
                newrow["headerEN6"] = ten_tk26.Trim();
                newrow["headerEN7"] = ten_tk27.Trim();
                newrow["headerEN8"] = ten_tk28.Trim();


                DsPrint.Tables["tbHeader"].Rows.Add(newrow);


                // tbColumn is emptied so that only this group's rows reach the report.
                DsPrint.Tables["tbColumn"].Clear();
                DataTable dms = new DataTable();

                // Slots fill in order, so the first null slot ends the group, and this chain picks
                // the projection that lists exactly the non-null column names. ToTable(true, ...)
                // returns distinct rows over ma_so, the labels and those value columns. P11 must
                // contain every named column, or ToTable throws.
                if (a1 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "ma_so",
                        "bold",
                        "chi_tieu",
                        "chi_tieu2").Copy();
                }
                else if (a2 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "ma_so",
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1).Copy();
                }
                else if (a3 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "ma_so",
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2).Copy();
                }
                else if (a4 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "ma_so",
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3).Copy();
                }
                else if (a5 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "ma_so",
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3, a4).Copy();
                }
                else if (a6 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "ma_so",
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3, a4, a5).Copy();
                }
                else if (a7 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "ma_so",
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3, a4, a5, a6).Copy();
                }
                else if (a8 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "ma_so",
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3, a4, a5, a6, a7).Copy();
                }
                else
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "ma_so",
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3, a4, a5, a6, a7, a8).Copy();
                }

                // Each distinct P11 row becomes one tbColumn row. Slot k takes the value of column
                // ak, and unused slots stay DBNull.
                foreach (DataRow row in dms.Rows)
                {
                    newrow = DsPrint.Tables["tbColumn"].NewRow();
                    newrow["bold"] = row["bold"];

                    newrow["chi_tieu"] = row["chi_tieu"];
                    newrow["chi_tieu2"] = row["chi_tieu2"];

                    if (a1 != null)
                        newrow["Column1"] = row[a1];
                    if (a2 != null)
                        newrow["Column2"] = row[a2];
                    if (a3 != null)
                        newrow["Column3"] = row[a3];
                    if (a4 != null)
                        newrow["Column4"] = row[a4];
                    if (a5 != null)
                        newrow["Column5"] = row[a5];
                    if (a6 != null)
                        newrow["Column6"] = row[a6];
                    if (a7 != null)
                        newrow["Column7"] = row[a7];
                    if (a8 != null)
                        newrow["Column8"] = row[a8];

                    DsPrint.Tables["tbColumn"].Rows.Add(newrow);
                }

                // Output happens inside the group loop, so one preview or print call is made for
                // each group of eight.
                if (isPreview)
                    GridSearch.V_Xem(true);
                else
                    GridSearch.V_In(1);
            }
        }

        /// <summary>
        /// Previews or prints, then always closes the window. It first records Kieu_In in StartUp
        /// and in row 0 of tblInfo, which must therefore hold a row. Kieu_In "1" rebuilds the
        /// page-11 group tables and renders once. Any other value walks report pages 1..dentrang,
        /// makes each page's grid record active, writes its so_trang start number, and renders only
        /// the pages from tutrang to dentrang. Page 11 is rendered through XemP11.
        /// </summary>
        void Xem(bool isPreview, int tutrang, int dentrang)
        {
            StartUp.Kieu_In = Kieu_In;
            DsPrint.Tables["tblInfo"].Rows[0]["kieu_in"] = Kieu_In;

            if (Kieu_In == "1")
            {
                GetDataTableP11();
                if (isPreview)
                    GridSearch.V_Xem(false);
                else
                    GridSearch.V_In(1);
            }
            else
            {
                // so_trang_stt is the running value written to tblInfo.so_trang. so_trang is the
                // page count read after the previous found page.
                int so_trang_stt = 1;
                int so_trang = 0;
                // The timestamp is set once, so every page in this run carries the same date and
                // time.
                DsPrint.Tables["tblInfo"].Rows[0]["ngay_gio_in"] = DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToString("HH:mm:ss");
                // The loop starts at 1 rather than tutrang, so pages before the range still
                // advance the start number even though they are not rendered.
                for (int i = 1; i <= dentrang; i++)
                {
                    // Looks for the record whose trimmed report column equals rep_file + "P" + a
                    // two-digit page; page 3 looks for "QD15GLTCTMP03". A page with no matching
                    // record is skipped and leaves both counters unchanged.
                    var record = GridSearch.XGReport.Records.FirstOrDefault(x => ((x as DataRecord).DataItem as DataRowView)["report"].ToString().Trim() == String.Format("{0}P{1:00}", rep_file, i));
                    if (record == null)
                        continue;

                    // The record is made active before so_trang is written and before any output
                    // call for this page.
                    GridSearch.XGReport.ActiveRecord = record;

                    // Worked trace: starting from 1 and 0, page 1 gives 1+0-1 = 0. If page 1 then
                    // reports 3 pages, page 2 gets 0+3 = 3, and if page 2 reports 2, page 3 gets
                    // 5.
                    if (i == 1)
                        so_trang_stt = so_trang_stt + so_trang - 1;
                    else
                        so_trang_stt += so_trang;

                    DsPrint.Tables["tblInfo"].Rows[0]["so_trang"] = so_trang_stt;

                    if ((i >= tutrang && i <= dentrang))
                    {
                        // Page 11 needs the per-group header and value tables, so XemP11 renders
                        // it instead of a single output call.
                        if (i == 11)
                        {
                            XemP11(isPreview);
                        }
                        else
                        {
                            if (isPreview)
                                GridSearch.V_Xem(true);
                            else
                                GridSearch.V_In(1);
                        }
                    }

                    // Read after the page is handled, so the next found page adds it to
                    // so_trang_stt.
                    so_trang = GridSearch.GetPageCount();
                }
            }

            Close();
        }

        #endregion //Event Handler
        /// <summary>
        /// Previews the range typed in txtTrang1..txtTrang2 after setting lan from the active
        /// record. The nValue casts drop any fraction. Nothing happens when no DataRecord is
        /// active.
        /// </summary>
        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridSearch.XGReport.ActiveRecord is DataRecord record)) return;
            lan = record.Cells["lan"].Value.ToString().Trim();
            lan = (lan.Equals("Việt")) ? "V" : "E";
            Xem(true, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }
        /// <summary>
        /// Same as the preview button, but Xem takes the print path through V_In(1).
        /// </summary>
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridSearch.XGReport.ActiveRecord is DataRecord record)) return;
            lan = record.Cells["lan"].Value.ToString().Trim();
            lan = (lan.Equals("Việt")) ? "V" : "E";
            Xem(false, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }
        /// <summary>
        /// "1" renders the whole set in one call; any other value renders page by page over a
        /// range. The value is backed by a dependency property, and Xem copies it back into
        /// StartUp.Kieu_In.
        /// </summary>
        public string Kieu_In
        {
            get { return (string)GetValue(Kieu_InProperty); }
            set { SetValue(Kieu_InProperty, value); }
        }

        private static void OnKieuInChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

        }
        /// <summary>
        /// The default "2" holds only until the constructor copies StartUp.Kieu_In.
        /// </summary>
        public static readonly DependencyProperty Kieu_InProperty =
            DependencyProperty.Register("Kieu_In", typeof(string), typeof(Gltctm15In), new UIPropertyMetadata("2", OnKieuInChanged));
        /// <summary>
        /// An empty box becomes "1" before being stored, so this field never leaves Kieu_In empty.
        /// Any other text is stored as typed, and Xem treats every value except "1" as page-by-page
        /// mode.
        /// </summary>
        private void txtKieuIn_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKieuIn.Text.Trim().Length == 0) txtKieuIn.Text = "1";
            Kieu_In = txtKieuIn.Text.ToString();
        }

        /// <summary>
        /// Dependency property registered with a default of 1.
        /// </summary>
        public int Trang1
        {
            get
            {
                return (int)GetValue(Trang1Property);
            }
            set
            {
                SetValue(Trang1Property, value);
            }
        }
        public static readonly DependencyProperty Trang1Property =
            DependencyProperty.Register("Trang1", typeof(int), typeof(Gltctm15In), new UIPropertyMetadata(1));

        /// <summary>
        /// Dependency property registered with a default of 1.
        /// </summary>
        public int Trang2
        {
            get
            {
                return (int)GetValue(Trang2Property);
            }
            set
            {
                SetValue(Trang2Property, value);
            }
        }
        public static readonly DependencyProperty Trang2Property =
            DependencyProperty.Register("Trang2", typeof(int), typeof(Gltctm15In), new UIPropertyMetadata(1));
        /// <summary>
        /// The page-range boxes are editable only while the trimmed text is exactly "2". The
        /// buttons still pass the range in every mode, but Xem ignores it when Kieu_In is "1".
        /// </summary>
        private void txtKieuIn_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            txtTrang1.IsEnabled = txtKieuIn.Text.Trim() == "2";
            txtTrang2.IsEnabled = txtKieuIn.Text.Trim() == "2";
        }


        /// <summary>
        /// Selecting all on focus lets a typed page number replace the old one.
        /// </summary>
        private void txtTrang2_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTrang2.SelectAll();
        }

        private void txtTrang1_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTrang1.SelectAll();
        }

        /// <summary>
        /// Exports the typed page range. If the active record is missing or is not a DataRecord,
        /// null is passed, and Export then defaults to Vietnamese.
        /// </summary>
        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            Export(GridSearch.XGReport.ActiveRecord as DataRecord, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }
        /// <summary>
        /// Builds the page tables with FilteData, asks for an .xls path, then writes one worksheet
        /// per page from trang1 to trang2, each named after its table (P01, P02, ...). Formats,
        /// widths and visibility come from the matching field of StartUp.dgw[i-1]; this relies on
        /// FilteData creating each table's columns in that same field order. Row 0 is a header row
        /// and data starts at row 1. The saved file is then opened, and any exception goes only to
        /// ErrorLog.CatchMessage.
        /// </summary>
        public static void Export(DataRecord record, int trang1, int trang2)
        {
            try
            {
                // FilteData indexes StartUp.dgw by page minus one, so every page in the range
                // needs a grid there.
                DataSet dt = FilteData(trang1, trang2);

                // lan is the static flag shared with the window handlers. It defaults to
                // Vietnamese when no record is given.
                lan = "Việt";
                if (record != null) lan = record.Cells["lan"].Value.ToString().Trim();
                lan = lan.Equals("Việt") ? "V" : "E";

                SaveFileDialog dialog = new SaveFileDialog();
                dialog.DefaultExt = ".xls";
                dialog.Filter = "Excel files (*.xls)|*.xls";
                dialog.Title = "Export Excel File To";
                dialog.FileName = string.Format("Ban thuyet minh bao cao tai chinh(QD15)({0})", DateTime.Now.ToShortDateString());

                if (dialog.ShowDialog() == true)
                {
                    string path = dialog.FileName;
                    // An empty file name ends the export without writing anything.
                    if (string.IsNullOrEmpty(path))
                        return;

                    Excel.Workbook workbook = new Excel.Workbook();
                    Excel.Worksheet worksheet = null;

                    for (int i = trang1; i <= trang2; i++)
                    {
                        string p = string.Format("P{0:00}", i);
                        worksheet = workbook.Worksheets.Add(dt.Tables[p].TableName);

                        for (int j = 0; j < dt.Tables[p].Columns.Count; j++)
                        {
                            // The field Tag selects a number format through GetFormatString.
                            // Fields without a Tag keep the column's default format.
                            var _Sw = StartUp.dgw[i - 1].FieldLayouts[0].Fields[j].Tag;
                            if (_Sw != null)
                                worksheet.Columns[j].CellFormat.FormatString = GetFormatString(_Sw);

                            var _widt = StartUp.dgw[i - 1].FieldLayouts[0].Fields[j].Width;
                            int colwi = 0;

                            // A field width is parsed from its text and scaled by 50 on page 1 and
                            // by 40 elsewhere, so 120 becomes 6000 or 4800. Without a width, page
                            // 11 and any column from index 5 on get 4550, and the rest get 0.
                            if (_widt != null)
                                if (i == 1)
                                    colwi = int.Parse(_widt.ToString()) * 50;
                                else
                                    colwi = int.Parse(_widt.ToString()) * 40;
                            else
                                if (i == 11 || j >= 5)
                                colwi = 4550;

                            string name = StartUp.dgw[i - 1].FieldLayouts[0].Fields[j].Name.ToString();

                            // Row 0 is styled as a header on every sheet. Only pages after 1 get
                            // the fill colour and the column captions, so row 0 of page 1 stays
                            // empty.
                            worksheet.Rows[0].Cells[j].CellFormat.WrapText = Infragistics.Excel.ExcelDefaultableBoolean.True;
                            worksheet.Rows[0].Cells[j].CellFormat.Alignment = Infragistics.Excel.HorizontalCellAlignment.Center;
                            worksheet.Rows[0].Cells[j].CellFormat.Font.Bold = Infragistics.Excel.ExcelDefaultableBoolean.True;
                            if (i != 1)
                            {
                                worksheet.Rows[0].Cells[j].CellFormat.FillPatternForegroundColor = System.Drawing.Color.FromArgb(224, 242, 224);
                                worksheet.Rows[0].Cells[j].Value = dt.Tables[p].Columns[j].Caption.ToString();
                            }

                            worksheet.Columns[j].Width = colwi;

                            // Technical columns are hidden. chi_tieu shows only for Vietnamese and
                            // chi_tieu2 only for English, so one label column is visible at a
                            // time. Page 2 also hides tk and cach_tinh.
                            if (name.Equals("bac_ct") || name.Equals("stt") || name.Equals("ma_so") || name.Equals("bold") || name.Equals("kind") || name.Equals("ma_so0"))
                                worksheet.Columns[j].Hidden = true;
                            if (name.Equals("chi_tieu"))
                                worksheet.Columns[j].Hidden = lan.Equals("E");
                            if (name.Equals("chi_tieu2"))
                                worksheet.Columns[j].Hidden = lan.Equals("V");
                            if (i == 2)
                            {
                                if (name.Equals("tk"))
                                    worksheet.Columns[j].Hidden = true;
                                if (name.Equals("cach_tinh"))
                                    worksheet.Columns[j].Hidden = true;
                            }
                        }
                        // Data rows start at 1, under the header row, and each cell value is
                        // copied as is with text wrapping.
                        int row = 1;
                        foreach (DataRow dtrow in dt.Tables[p].Rows)
                        {
                            for (int x = 0; x < dt.Tables[p].Columns.Count; x++)
                            {
                                worksheet.Rows[row].Cells[x].Value = dtrow[x];
                                worksheet.Rows[row].Cells[x].CellFormat.WrapText = Infragistics.Excel.ExcelDefaultableBoolean.True;
                                // A row whose bold value is "1" is bolded in every column, so each
                                // exported table needs a bold column.
                                if (dtrow["bold"].ToString().Trim() == "1")
                                {
                                    worksheet.Rows[row].Cells[x].CellFormat.Font.Bold = Infragistics.Excel.ExcelDefaultableBoolean.True;
                                }

                                // On page 1, stt 10000 marks the title row, which is written as a
                                // bold formatted string of height 300 and centered. stt 10001
                                // marks the period rows, which are only centered. These are the
                                // markers FilteData puts on those rows.
                                if (i == 1)
                                {
                                    if (dtrow["stt"].ToString().Trim() == "10000")
                                    {
                                        if (dtrow[x].ToString().Length > 0)
                                        {
                                            Infragistics.Excel.FormattedString font = new Infragistics.Excel.FormattedString(dtrow[x].ToString());
                                            worksheet.Rows[row].Cells[x].Value = font;
                                            Infragistics.Excel.FormattedStringFont x1 = font.GetFont(0, dtrow[x].ToString().Length);
                                            x1.Bold = Infragistics.Excel.ExcelDefaultableBoolean.True;
                                            x1.Height = 300;
                                            worksheet.Rows[row].Cells[x].CellFormat.Alignment = Infragistics.Excel.HorizontalCellAlignment.Center;
                                        }
                                    }
                                    if (dtrow["stt"].ToString().Trim() == "10001")
                                    {
                                        worksheet.Rows[row].Cells[x].CellFormat.Alignment = Infragistics.Excel.HorizontalCellAlignment.Center;
                                    }
                                }
                            }
                            row++;
                        }
                        // Pages after 1 freeze the header row and the first four columns, so
                        // labels stay in view while scrolling.
                        worksheet.DisplayOptions.PanesAreFrozen = true;
                        if (i != 1)
                        {
                            worksheet.DisplayOptions.FrozenPaneSettings.FrozenRows = 1;
                            worksheet.DisplayOptions.FrozenPaneSettings.FrozenColumns = 4;
                        }
                    }
                    // The first sheet added, for page trang1, is made the selected sheet before
                    // saving.
                    workbook.WindowOptions.SelectedWorksheet = workbook.Worksheets.ElementAt(0);
                    workbook.Save(path);
                    // Opens the saved file through the shell, using whatever program is registered
                    // for .xls.
                    System.Diagnostics.Process.Start(path);
                }
            }
            catch (Exception e)
            {
                SmErrorLib.ErrorLog.CatchMessage(e);
            }
        }
        /// <summary>
        /// Maps the three numeric tags to "NUM", and null or any other tag to "". FilteData uses
        /// the result to type columns as double.
        /// </summary>
        public static string GetDataType(object id)
        {
            if (id == null)
                return "";
            string str = id.ToString();
            if (str != null)
                switch (str)
                {
                    case "M_IP_SL":
                        return "NUM";
                    case "M_IP_TIEN":
                        return "NUM";
                    case "M_IP_TIEN_NT":
                        return "NUM";
                }
            return "";
        }
        /// <summary>
        /// Turns a field Tag into an Excel format string. M_IP_SL and M_IP_TIEN_NT use the strings
        /// held in StartUp. M_IP_TIEN is fixed to thousands separators with negatives in
        /// parentheses and zero shown as 0, so -1234 shows as (1,234). Null or any other tag yields
        /// "".
        /// </summary>
        public static string GetFormatString(object tag)
        {
            if (tag == null)
                return "";
            string str = tag.ToString();
            if (str != null)
                switch (str)
                {
                    case "M_IP_SL":
                        return StartUp.sIp_sl;
                    case "M_IP_TIEN":
                        return "#,#;(#,#);0";
                    case "M_IP_TIEN_NT":
                        return StartUp.sIp_tien_nt;
                }
            return "";
        }
        /// <summary>
        /// Rebuilds each page from trang1 to trang2 as a table named P plus two digits. Columns
        /// follow the fields of the first field layout of StartUp.dgw[i-1] in order, typed double
        /// for numeric tags and string otherwise, and captioned with the field label. Page 1 first
        /// gets company, title and period rows; several pages get bold heading rows; then every
        /// grid record is copied. A range with trang1 greater than trang2 returns an empty DataSet.
        /// </summary>
        public static DataSet FilteData(int trang1, int trang2)
        {

            DataSet dt = new DataSet();

            for (int i = trang1; i <= trang2; i++)
            {
                DataTable dtbl = new DataTable();
                dtbl.TableName = string.Format("P{0:00}", i);

                for (int j = 1; j <= StartUp.dgw[i - 1].FieldLayouts[0].Fields.Count; j++)
                {
                    DataColumn column = new DataColumn();
                    column.ColumnName = StartUp.dgw[i - 1].FieldLayouts[0].Fields[j - 1].Name;
                    var rtag = StartUp.dgw[i - 1].FieldLayouts[0].Fields[j - 1].Tag;
                    if (GetDataType(rtag) == "NUM") column.DataType = typeof(double);
                    else column.DataType = typeof(string);
                    column.Caption = StartUp.dgw[i - 1].FieldLayouts[0].Fields[j - 1].Label.ToString();

                    dtbl.Columns.Add(column);
                }

                // Registration info is read on every page, but only the page-1 rows use it.
                DataTable company = JalroTra.StartupBase.SysObj.GetRegInfo();

                DataRow newrow = null;
                // Page 1 preamble, in order: company name, address, blank, title (stt 10000,
                // bold), blank, two period rows (stt 10001), blank. The table needs bold,
                // chi_tieu, chi_tieu2 and stt columns, because Columns[name] returns null for a
                // missing one and the next access throws.
                if (i == 1)
                {
                    newrow = dtbl.NewRow();
                    newrow[dtbl.Columns["bold"].ColumnName] = 0;
                    newrow[dtbl.Columns["chi_tieu"].ColumnName] = JalroTra.StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString().ToUpper();
                    newrow[dtbl.Columns["chi_tieu2"].ColumnName] = JalroTra.StartupBase.SysObj.GetSysVar2("M_Ten_CTY").ToString().ToUpper();

                    // System-variable values are replaced by registration rows 1 and 2. The empty
                    // catch keeps whatever was already set if a row is missing, so row 1 alone
                    // replaces chi_tieu but leaves chi_tieu2.
                    try
                    {
                        if (company != null)
                        {
                            newrow[dtbl.Columns["chi_tieu"].ColumnName] = company.Rows[1]["content"].ToString();
                            newrow[dtbl.Columns["chi_tieu2"].ColumnName] = company.Rows[2]["content"].ToString();
                        }
                    }
                    catch
                    {
                    }
                    dtbl.Rows.Add(newrow);


                    newrow = dtbl.NewRow();
                    newrow[dtbl.Columns["bold"].ColumnName] = 0;
                    newrow[dtbl.Columns["chi_tieu"].ColumnName] = JalroTra.StartupBase.SysObj.GetSysVar("M_DIA_CHI").ToString().ToUpper();
                    newrow[dtbl.Columns["chi_tieu2"].ColumnName] = JalroTra.StartupBase.SysObj.GetSysVar2("M_DIA_CHI").ToString().ToUpper();
                    try
                    {
                        if (company != null)
                        {
                            // The address follows the same rule, using registration rows 5 and 6.
                            newrow[dtbl.Columns["chi_tieu"].ColumnName] = company.Rows[5]["content"].ToString();
                            newrow[dtbl.Columns["chi_tieu2"].ColumnName] = company.Rows[6]["content"].ToString();
                        }
                    }
                    catch
                    {
                    }
                    dtbl.Rows.Add(newrow);

                    newrow = dtbl.NewRow();
                    dtbl.Rows.Add(newrow);

                    newrow = dtbl.NewRow();
                    // Export looks for these stt markers to format the rows. Export compares them
                    // as text, so the column's string or double type does not matter.
                    newrow[dtbl.Columns["stt"].ColumnName] = 10000;
                    newrow[dtbl.Columns["bold"].ColumnName] = 1;
                    newrow[dtbl.Columns["chi_tieu"].ColumnName] = "BẢN THUYẾT MINH BÁO CÁO TÀI CHÍNH";
                    newrow[dtbl.Columns["chi_tieu2"].ColumnName] = "INTERPRETATION OF FINANCIAL STATEMENT";
                    dtbl.Rows.Add(newrow);

                    newrow = dtbl.NewRow();
                    dtbl.Rows.Add(newrow);

                    newrow = dtbl.NewRow();
                    newrow[dtbl.Columns["stt"].ColumnName] = 10001;
                    newrow[dtbl.Columns["bold"].ColumnName] = 0;
                    newrow[dtbl.Columns["chi_tieu"].ColumnName] = "KỲ TRƯỚC TỪ NGÀY: " + StartUp._ngay_ct1.ToShortDateString() + " ĐẾN NGÀY: " + StartUp._ngay_ct2.ToShortDateString();
                    newrow[dtbl.Columns["chi_tieu2"].ColumnName] = "PREVIOUS PERIOD FROM: " + StartUp._ngay_ct1.ToShortDateString() + " TO: " + StartUp._ngay_ct2.ToShortDateString();
                    dtbl.Rows.Add(newrow);

                    newrow = dtbl.NewRow();
                    newrow[dtbl.Columns["stt"].ColumnName] = 10001;
                    newrow[dtbl.Columns["bold"].ColumnName] = 0;
                    newrow[dtbl.Columns["chi_tieu"].ColumnName] = "KỲ NÀY TỪ NGÀY: " + StartUp._ngay_ct1.ToShortDateString() + " ĐẾN NGÀY: " + StartUp._ngay_ct2.ToShortDateString();
                    newrow[dtbl.Columns["chi_tieu2"].ColumnName] = "CURRENT PERIOD FROM: " + StartUp._ngay_ct1.ToShortDateString() + " TO: " + StartUp._ngay_ct2.ToShortDateString();
                    dtbl.Rows.Add(newrow);

                    newrow = dtbl.NewRow();
                    dtbl.Rows.Add(newrow);
                }

                // These pages open with a bold heading row in both languages. Page 11 adds its
                // section heading inside the switch, then the common code adds a sub-heading row,
                // which is not marked bold.
                if (i == 2 || i == 3 || i == 4 || i == 5 || i == 6 || i == 7 || i == 9 || i == 11)
                {
                    newrow = dtbl.NewRow();
                    newrow[dtbl.Columns["bold"].ColumnName] = 1;

                    string str = string.Empty;
                    string stren = string.Empty;
                    switch (i)
                    {
                        case 2:
                            str = "V - Thông tin bổ sung cho các khoản mục trình bày trong Bảng cân đối kế toán";
                            stren = "V - Additional information of items present in balance sheet";
                            break;
                        case 3:
                            str = "8 - Tăng, giảm tài sản cố định hữu hình";
                            stren = "8 - Tangible fixed asset increase/decrease";
                            break;
                        case 4:
                            str = "9 - Tăng, giảm tài sản cố định thuê tài chính";
                            stren = "9 - Fixed assets of financial credit increase/decrease";
                            break;
                        case 5:
                            str = "10 - Tăng, giảm tài sản cố định vô hình";
                            stren = "10 - Intangible fixed assets increase/decrease";
                            break;
                        case 6:
                            str = "11 - Chi phí xây dựng cơ bản dở dang:";
                            stren = "11 - Capital construction in process:";
                            break;
                        case 7:
                            str = "12 - Tăng giảm bất động sản đầu tư";
                            stren = "12 - Invested real estate increase/decrease";
                            break;
                        case 9:
                            str = " c - Các khoản nợ thuê tài chính";
                            stren = " c - Financial accounts credit";
                            break;
                        case 11:
                            str = "22 - Vốn chủ sở hữu";
                            stren = "22 - Owner's equity";
                            newrow[dtbl.Columns["chi_tieu"].ColumnName] = str;
                            newrow[dtbl.Columns["chi_tieu2"].ColumnName] = stren;
                            dtbl.Rows.Add(newrow);

                            newrow = dtbl.NewRow();
                            str = "  a - Bảng đối chiếu biến động của Vốn chủ sở hữu";
                            stren = "  a - Owner's equity fluctuation sheet";
                            break;
                    }
                    newrow[dtbl.Columns["chi_tieu"].ColumnName] = str;
                    newrow[dtbl.Columns["chi_tieu2"].ColumnName] = stren;
                    dtbl.Rows.Add(newrow);
                }

                // Cells are copied by position d, so each record's cell order must match the field
                // order used to build the columns. A record that is not a DataRecord makes record
                // null, and the cell access then throws.
                for (int j = 0; j < StartUp.dgw[i - 1].Records.Count; j++)
                {
                    DataRecord record = StartUp.dgw[i - 1].Records[j] as DataRecord;
                    DataRowView item = record.DataItem as DataRowView;
                    newrow = dtbl.NewRow();

                    for (int d = 0; d < dtbl.Columns.Count; d++)
                    {
                        newrow[dtbl.Columns[d].ColumnName] = record.Cells[d].Value;
                    }
                    dtbl.Rows.Add(newrow);
                    // On P01, a record with non-empty noi_dung is followed by an extra row
                    // carrying that text in chi_tieu. The data item must therefore have a noi_dung
                    // column.
                    if (dtbl.TableName == "P01" && item["noi_dung"].ToString().Trim() != "")
                    {
                        DataRow newrowP01 = dtbl.NewRow();
                        newrowP01["chi_tieu"] = item["noi_dung"];
                        dtbl.Rows.Add(newrowP01);
                    }
                }

                dt.Tables.Add(dtbl);
            }
            return dt;
        }
        /// <summary>
        /// Builds one table per group of eight accounts, named tbColumn0, tbColumn1 and so on, so
        /// the whole page-11 matrix is in DsPrint at once. Each table has tbColumn's columns plus
        /// the sixteen header columns. Slots are chosen by the same rules as XemP11, with the last
        /// account mapping to "T_A". A table with the same name is removed first, so repeated calls
        /// replace it.
        /// </summary>
        void GetDataTableP11()
        {

            int i = 0;

            DataTable Dmtk = new DataTable("Dmtk");
            DataRow[] rows = DsPrint.Tables["Dmtk"].Select();
            if (rows.Length > 0)
                Dmtk = rows.CopyToDataTable();

            i = Dmtk.Rows.Count;
            int iRow = i / 8;
            int lastRow = i % 8;

            string a1, a2, a3, a4, a5, a6, a7, a8;
            string ten_tk1, ten_tk2, ten_tk3, ten_tk4, ten_tk5, ten_tk6, ten_tk7, ten_tk8;
            string ten_tk21, ten_tk22, ten_tk23, ten_tk24, ten_tk25, ten_tk26, ten_tk27, ten_tk28;

            for (int j = 0; j < iRow + (lastRow > 0 ? 1 : 0); j++)
            {

                if (8 * j < Dmtk.Rows.Count)
                {
                    ten_tk1 = Dmtk.Rows[8 * j]["ten_tk"].ToString().Trim();
                    ten_tk21 = Dmtk.Rows[8 * j]["ten_tk2"].ToString().Trim();

                    if (8 * j == Dmtk.Rows.Count - 1)
                        a1 = "T_A";
                    else
                        a1 = "A" + Dmtk.Rows[8 * j]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk1 = "";
                    ten_tk21 = "";
                    a1 = null;
                }

                if (8 * j + 1 < Dmtk.Rows.Count)
                {
                    ten_tk2 = Dmtk.Rows[8 * j + 1]["ten_tk"].ToString().Trim();
                    ten_tk22 = Dmtk.Rows[8 * j + 1]["ten_tk2"].ToString().Trim();

                    if (8 * j + 1 == Dmtk.Rows.Count - 1)
                        a2 = "T_A";
                    else
                        a2 = "A" + Dmtk.Rows[8 * j + 1]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk2 = "";
                    ten_tk22 = "";
                    a2 = null;
                }


                if (8 * j + 2 < Dmtk.Rows.Count)
                {
                    ten_tk3 = Dmtk.Rows[8 * j + 2]["ten_tk"].ToString().Trim();
                    ten_tk23 = Dmtk.Rows[8 * j + 2]["ten_tk2"].ToString().Trim();

                    if (8 * j + 2 == Dmtk.Rows.Count - 1)
                        a3 = "T_A";
                    else
                        a3 = "A" + Dmtk.Rows[8 * j + 2]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk3 = "";
                    ten_tk23 = "";
                    a3 = null;
                }

                if (8 * j + 3 < Dmtk.Rows.Count)
                {
                    ten_tk4 = Dmtk.Rows[8 * j + 3]["ten_tk"].ToString().Trim();
                    ten_tk24 = Dmtk.Rows[8 * j + 3]["ten_tk2"].ToString().Trim();

                    if (8 * j + 3 == Dmtk.Rows.Count - 1)
                        a4 = "T_A";
                    else
                        a4 = "A" + Dmtk.Rows[8 * j + 3]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk4 = "";
                    ten_tk24 = "";
                    a4 = null;
                }


                if (8 * j + 4 < Dmtk.Rows.Count)
                {
                    ten_tk5 = Dmtk.Rows[8 * j + 4]["ten_tk"].ToString().Trim();
                    ten_tk25 = Dmtk.Rows[8 * j + 4]["ten_tk2"].ToString().Trim();

                    if (8 * j + 4 == Dmtk.Rows.Count - 1)
                        a5 = "T_A";
                    else
                        a5 = "A" + Dmtk.Rows[8 * j + 4]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk5 = "";
                    ten_tk25 = "";
                    a5 = null;
                }


                if (8 * j + 5 < Dmtk.Rows.Count)
                {
                    ten_tk6 = Dmtk.Rows[8 * j + 5]["ten_tk"].ToString().Trim();
                    ten_tk26 = Dmtk.Rows[8 * j + 5]["ten_tk2"].ToString().Trim();

                    if (8 * j + 5 == Dmtk.Rows.Count - 1)
                        a6 = "T_A";
                    else
                        a6 = "A" + Dmtk.Rows[8 * j + 5]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk6 = "";
                    ten_tk26 = "";
                    a6 = null;
                }

                if (8 * j + 6 < Dmtk.Rows.Count)
                {
                    ten_tk7 = Dmtk.Rows[8 * j + 6]["ten_tk"].ToString().Trim();
                    ten_tk27 = Dmtk.Rows[8 * j + 6]["ten_tk2"].ToString().Trim();

                    if (8 * j + 6 == Dmtk.Rows.Count - 1)
                        a7 = "T_A";
                    else
                        a7 = "A" + Dmtk.Rows[8 * j + 6]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk7 = "";
                    ten_tk27 = "";
                    a7 = null;
                }

                if (8 * j + 7 < Dmtk.Rows.Count)
                {
                    ten_tk8 = Dmtk.Rows[8 * j + 7]["ten_tk"].ToString().Trim();
                    ten_tk28 = Dmtk.Rows[8 * j + 7]["ten_tk2"].ToString().Trim();

                    if (8 * j + 7 == Dmtk.Rows.Count - 1)
                        a8 = "T_A";
                    else
                        a8 = "A" + Dmtk.Rows[8 * j + 7]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk8 = "";
                    ten_tk28 = "";
                    a8 = null;
                }

                DataTable dms = new DataTable();

                if (a1 == null)
                {
                    // Unlike XemP11, ma_so is not in the projection. P11 rows with equal bold,
                    // labels and values in the selected columns therefore collapse into one row.
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "bold",
                        "chi_tieu",
                        "chi_tieu2").Copy();
                }
                else if (a2 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1).Copy();
                }
                else if (a3 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2).Copy();
                }
                else if (a4 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3).Copy();
                }
                else if (a5 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3, a4).Copy();
                }
                else if (a6 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3, a4, a5).Copy();
                }
                else if (a7 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3, a4, a5, a6).Copy();
                }
                else if (a8 == null)
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3, a4, a5, a6, a7).Copy();
                }
                else
                {
                    dms = DsPrint.Tables["P11"].DefaultView.ToTable(true,
                        "bold",
                        "chi_tieu",
                        "chi_tieu2", a1, a2, a3, a4, a5, a6, a7, a8).Copy();
                }

                // Copy then Clear keeps tbColumn's schema (bold as int, decimal slots) without its
                // rows. tbColumn must exist, which Form_Loaded ensures before its call.
                DataTable newdt = DsPrint.Tables["tbColumn"].Copy();

                newdt.Clear();
                newdt.Columns.Add("header1");
                newdt.Columns.Add("header2");
                newdt.Columns.Add("header3");
                newdt.Columns.Add("header4");
                newdt.Columns.Add("header5");
                newdt.Columns.Add("header6");
                newdt.Columns.Add("header7");
                newdt.Columns.Add("header8");

                newdt.Columns.Add("headerEN1");
                newdt.Columns.Add("headerEN2");
                newdt.Columns.Add("headerEN3");
                newdt.Columns.Add("headerEN4");
                newdt.Columns.Add("headerEN5");
                newdt.Columns.Add("headerEN6");
                newdt.Columns.Add("headerEN7");
                newdt.Columns.Add("headerEN8");

                newdt.TableName = "tbColumn" + j.ToString();

                // Removing the old table first avoids the exception Tables.Add raises on a
                // duplicate name.
                if (!(DsPrint.Tables.IndexOf("tbColumn" + j.ToString()) == -1))
                {
                    DsPrint.Tables.Remove("tbColumn" + j.ToString());
                }

                DsPrint.Tables.Add(newdt);


                foreach (DataRow row in dms.Rows)
                {
                    // Every row repeats the group's header titles, upper-cased in both languages.
                    // For unused slots, header and value stay DBNull.
                    DataRow newrow = newdt.NewRow();
                    newrow["bold"] = row["bold"];

                    newrow["chi_tieu"] = row["chi_tieu"];
                    newrow["chi_tieu2"] = row["chi_tieu2"];

                    if (a1 != null)
                    {
                        newrow["header1"] = ten_tk1.Trim().ToUpper();
                        newrow["headerEN1"] = ten_tk21.Trim().ToUpper();
                        newrow["Column1"] = row[a1];
                    }
                    if (a2 != null)
                    {
                        newrow["header2"] = ten_tk2.Trim().ToUpper();
                        newrow["headerEN2"] = ten_tk22.Trim().ToUpper();
                        newrow["Column2"] = row[a2];
                    }
                    if (a3 != null)
                    {
                        newrow["header3"] = ten_tk3.Trim().ToUpper();
                        newrow["headerEN3"] = ten_tk23.Trim().ToUpper();
                        newrow["Column3"] = row[a3];
                    }
                    if (a4 != null)
                    {
                        newrow["header4"] = ten_tk4.Trim().ToUpper();
                        newrow["headerEN4"] = ten_tk24.Trim().ToUpper();
                        newrow["Column4"] = row[a4];
                    }
                    if (a5 != null)
                    {
                        newrow["header5"] = ten_tk5.Trim().ToUpper();
                        newrow["headerEN5"] = ten_tk25.Trim().ToUpper();
                        newrow["Column5"] = row[a5];
                    }
                    if (a6 != null)
                    {
                        newrow["header6"] = ten_tk6.Trim().ToUpper();
                        newrow["headerEN6"] = ten_tk26.Trim().ToUpper();
                        newrow["Column6"] = row[a6];
                    }
                    if (a7 != null)
                    {
                        newrow["header7"] = ten_tk7.Trim().ToUpper();
                        newrow["headerEN7"] = ten_tk27.Trim().ToUpper();
                        newrow["Column7"] = row[a7];
                    }
                    if (a8 != null)
                    {
                        newrow["header8"] = ten_tk8.Trim().ToUpper();
                        newrow["headerEN8"] = ten_tk28.Trim().ToUpper();
                        newrow["Column8"] = row[a8];
                    }

                    newdt.Rows.Add(newrow);
                }
            }
        }

        /// <summary>
        /// Passes this window's native handle, taken from WindowInteropHelper, to
        /// GridSearch.V_XuatPdf together with an empty string.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr hWndSource = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, hWndSource);
        }
    }
}
