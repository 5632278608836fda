/*
 * Prints, previews, exports to PDF or exports to Excel a multi-page report built from
 * StartUp.TT99Gltctm, the report/page list, and StartUp.dgw, the grids for each page. On load the
 * window adds the header and column tables to the shared DsPrint set, if they are missing, and
 * then calls GetDataTableVONCSH. That method splits the VONCSH table's account columns into groups
 * of eight, stored as tables tbColumn0, tbColumn1 and so on. Xem either sends every report/page
 * pair in one call when Kieu_In is "1", or walks a page range page by page, and then closes the
 * window. The Excel path is static: FilteData copies each page's grid rows into tables named
 * Pii_jj, and Export writes one worksheet per page. The static lan field decides which of the two
 * text columns is hidden in Excel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data;
using System.Windows.Interop;
using System.IO;
using System.Diagnostics;
using JalroTra;
using SmReport;
using Infragistics.Excel;
using System.Drawing;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;

namespace Gltctm99
{
    // DependencyProperty
    public partial class Gltctm15In
    {
        #region Dependency property
        /// <summary>
        /// Kieu_In is registered with default "2" and a change callback, but the constructor
        /// overwrites it at once with StartUp.Kieu_In. Trang1 and Trang2 below both default to 1.
        /// </summary>
        public static readonly DependencyProperty Kieu_InProperty =
            DependencyProperty.Register("Kieu_In", typeof(string), typeof(Gltctm15In), new UIPropertyMetadata("2", OnKieuInChanged));

        public static readonly DependencyProperty Trang1Property =
            DependencyProperty.Register("Trang1", typeof(int), typeof(Gltctm15In), new UIPropertyMetadata(1));

        public static readonly DependencyProperty Trang2Property =
            DependencyProperty.Register("Trang2", typeof(int), typeof(Gltctm15In), new UIPropertyMetadata(1));
        #endregion
    }

    public partial class Gltctm15In
    {

        #region Declaration
        /// <summary>
        /// Static, so every instance and the static Export method share it. After the mapping in
        /// the click handlers and Export it holds "V" when the grid's lan cell reads "Việt", and
        /// "E" for any other value.
        /// </summary>
        private static string lan = "V";
        #endregion

        /// <summary>
        /// Overwritten in the constructor with the rep_file value of StartUp.drCommandInfo, so this
        /// initial value applies only until then.
        /// </summary>
        string rep_file = "TT99GLTCTM";
        /// <summary>
        /// Public so the caller can fill it before the window loads. Form_Loaded and
        /// GetDataTableVONCSH expect it to hold the "Dmtk" and "VONCSH" tables, and Xem expects a
        /// "tblInfo" table with at least one row.
        /// </summary>
        public DataSet DsPrint = new DataSet();
        public DataTable tbHeader;
        public DataTable tbColumn;
        /// <summary>
        /// Re-entrancy flag for the report double-click. It stays true from the start of a preview
        /// until a queued dispatcher callback clears it.
        /// </summary>
        bool isdoubleclick = false;

        #region Init
        /// <summary>
        /// GridSearch.ReportGroupName and rep_file get the same trimmed value. Kieu_In starts from
        /// StartUp.Kieu_In, which Xem writes back, so the last choice carries over to the next time
        /// this window opens.
        /// </summary>
        public Gltctm15In()
        {
            InitializeComponent();
            
            GridSearch.ReportGroupName = rep_file = StartUp.drCommandInfo["rep_file"].ToString().Trim();
            Kieu_In = StartUp.Kieu_In;
        }
        /// <summary>
        /// The grid is bound to DsPrint before the tables below are added. This works because
        /// DsPrint is the same object, so tables added afterwards are still part of the bound set.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = DsPrint;
            GridSearch.ReportPreviewMouseDoubleClick +=new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            txtKieuIn.Text = Kieu_In;
            // The table is created only when DsPrint lacks it. If the caller already supplied one,
            // that table is kept, and the tbHeader field then stays null.
            if (DsPrint.Tables.IndexOf("tbHeader") == -1)
            {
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
            // Column1 to Column8 are decimal slots, one for each of up to eight account columns in
            // a group. GetDataTableVONCSH copies this schema for each group, so this table must
            // exist before that method runs.
            if (DsPrint.Tables.IndexOf("tbColumn") == -1)
            {
                tbColumn = new DataTable("tbColumn");
                tbColumn.Columns.Add("bold", typeof(int));
                tbColumn.Columns.Add("chi_tieu");
                tbColumn.Columns.Add("chi_tieu2");
                //cot reports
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
            // Builds the tbColumnN group tables as soon as the window loads, so the report grid
            // has them before any print or preview request.
            GetDataTableVONCSH("VONCSH");
            
        }
        /// <summary>
        /// A double-click on the report list runs the same path as the preview button. While
        /// isdoubleclick is true, further double-clicks are ignored.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isdoubleclick == false)
            {
                isdoubleclick = true;
                btnxem_Click(null, null);
                // The flag is cleared at Background priority, so the reset runs only after the
                // dispatcher has handled its higher-priority queued work. Double-click events
                // already queued behind the preview therefore still see true.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)delegate()
                 {
                     isdoubleclick = false;
                 });
            }
        }

        /// <summary>
        /// Escape closes the window without printing anything.
        /// </summary>
        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }
        #endregion

        #region Button
        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// tag chooses the output: 0 prints, 1 previews, 2 exports to PDF. tutrang and dentrang are
        /// used only when Kieu_In is not "1". Whatever the path, the window closes at the end.
        /// </summary>
        private void Xem(int tag, int tutrang, int dentrang)
        {

            // The window handle is passed to the PDF export as its parent window.
            IntPtr parentHwnd = new WindowInteropHelper(this).Handle;

            // Writes the current value back so the next window starts with it. It is also stored
            // in tblInfo row 0 for the report itself to read.
            StartUp.Kieu_In = Kieu_In;
            DsPrint.Tables["tblInfo"].Rows[0]["kieu_in"] = Kieu_In;
            // Only the exact string "1" takes this branch. Every other value, including ones typed
            // by hand other than "2", falls through to the page-range branch.
            if (Kieu_In == "1")
            {
                GetDataTableVONCSH("VONCSH");
                string sRpts = "", sPages = "";
                // Joins every row's report and page names with "|" in table order. For example,
                // rows (R1, PA) and (R2, PB) give "|R1|R2" and "|PA|PB" before the leading
                // separator is trimmed.
                for (int i = 0; i < StartUp.TT99Gltctm.Rows.Count; i++)
                {
                    sRpts = sRpts + "|" + StartUp.TT99Gltctm.Rows[i]["report"].ToString().Trim();
                    sPages = sPages + "|" + StartUp.TT99Gltctm.Rows[i]["page"].ToString().Trim();
                }
                // Substring(1) drops the separator added before the first name. The sign report is
                // appended to the report list only, so in the example above sRpts becomes
                // "R1|R2|TT99GLTCTMSign" and sPages becomes "PA|PB", one entry shorter.
                sRpts = sRpts.Substring(1) + "|TT99GLTCTMSign";
                sPages = sPages.Substring(1);
                switch (tag)
                {

                    case 0:
                        // In
                        GridSearch.V_In((short)1, false, sRpts, sPages, "ReportFooterBand");
                        break;
                    case 1:
                        // preview
                        GridSearch.V_Xem(false, sRpts, sPages, "ReportFooterBand");
                        break;
                    case 2:
                        // pdf
                        GridSearch.V_XuatPdf(String.Empty, parentHwnd, sRpts, sPages, "ReportFooterBand");
                        break;
                }
            }
            else
            {
                // The print date and time are stamped into tblInfo only on the page-range path.
                DsPrint.Tables["tblInfo"].Rows[0]["ngay_gio_in"] = DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToString("HH:mm:ss");
                // A reversed range is swapped rather than rejected. For example, pages 5 to 2
                // become 2 to 5.
                if (tutrang > dentrang)
                {
                    int iTemp = tutrang;
                    tutrang = dentrang;
                    dentrang = iTemp;
                }
                for (int i = tutrang; i <= dentrang; i++)
                {
                    // Pads to at least two digits: page 3 gives "P03" and page 12 gives "P12".
                    // PadLeft never truncates, so page 123 would give "P123".
                    string page_order = "P" + i.ToString().PadLeft(2, '0');
                    //find first record match page_order
                    DataRow[] drs = StartUp.TT99Gltctm.Select("page_order = '" + page_order + "'");
                    // A page is sent only when exactly one row has this page_order. Zero matches
                    // or duplicate matches skip the page with no message.
                    if (drs.Length == 1)
                    {
                        string sReportName = drs[0]["report"].ToString().Trim();
                        string sPageName = drs[0]["page"].ToString().Trim();

                        // The VONCSH group tables are rebuilt just before the page that uses them,
                        // so they reflect DsPrint at that moment.
                        if (sPageName == "VONCSH")
                        {
                            GetDataTableVONCSH("VONCSH");
                        }

                        switch (tag)
                        {

                            case 0:
                                // In
                                GridSearch.V_In((short)1, i < dentrang, sReportName, sPageName, "ReportFooterBand");
                                break;
                            case 1:
                                // preview
                                GridSearch.V_Xem(i < dentrang, sReportName, sPageName, "ReportFooterBand");
                                break;
                            case 2:
                                // pdf
                                GridSearch.V_XuatPdf(String.Empty, parentHwnd, sReportName, sPageName, "ReportFooterBand");
                                break;
                        }
                    }
                }
            }
            // Closes in both branches, for all three tags, even when no page matched.
            this.Close();
        }

        /// <summary>
        /// Does nothing when the report grid has no active data record. Otherwise it sets the
        /// shared lan from that record and previews the chosen page range.
        /// </summary>
        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            DataRecord _currDataRecord = ((DataPresenterBase)GridSearch.XGReport).ActiveRecord as DataRecord;
            if (_currDataRecord == null)
                return;
            // Reads the record's lan cell and maps it to "V" or "E" on the next line.
            lan = _currDataRecord.Cells["lan"].Value.ToString().Trim();
            lan = lan.Equals("Việt") ? "V" : "E";
            Xem(1, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }

        /// <summary>
        /// Same steps as btnxem_Click, except that tag 0 sends the pages to the printer.
        /// </summary>
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            DataRecord _currDataRecord = ((DataPresenterBase)GridSearch.XGReport).ActiveRecord as DataRecord;
            if (_currDataRecord == null)
                return;
            lan = _currDataRecord.Cells["lan"].Value.ToString().Trim();
            lan = lan.Equals("Việt") ? "V" : "E";
            Xem(0, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }

        #endregion

        #region Control Action
        /// <summary>
        /// CLR wrapper over Kieu_InProperty. The text box and Xem read and write it through this
        /// property.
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
        /// A blank box is reset to "1", which makes the next Xem call send every report at once. No
        /// other value is checked here.
        /// </summary>
        private void txtKieuIn_LostFocus(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// The page-range boxes are enabled only when the text is exactly "2" after trimming, even
        /// though Xem uses the range for any value other than "1".
        /// </summary>
        private void txtKieuIn_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            txtTrang1.IsEnabled = txtKieuIn.Text.Trim() == "2";
            txtTrang2.IsEnabled = txtKieuIn.Text.Trim() == "2";
        }

        private void txtTrang2_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTrang2.SelectAll();
        }

        private void txtTrang1_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTrang1.SelectAll();
        }
        #endregion

        /// <summary>
        /// Rebuilds the VONCSH group tables first, but only when the start-page text trims to
        /// exactly "23". It then passes the grid's active record, which may be null, and the page
        /// range to the static Export.
        /// </summary>
        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            if (txtTrang1.Text.Trim() == "23") GetDataTableVONCSH("VONCSH");
            Export(((DataPresenterBase)GridSearch.XGReport).ActiveRecord as DataRecord, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }

        /// <summary>
        /// Static and driven only by StartUp state and its arguments. The rows are gathered by
        /// FilteData before the save dialog opens. Each page from trang1 up to trang2 becomes one
        /// worksheet, with the page's grids stacked one after another. Any exception is passed to
        /// ErrorLog.CatchMessage and not rethrown.
        /// </summary>
        public static void Export(DataRecord record, int trang1, int trang2)
        {
            try
            {
                DataSet dsdata = FilteData(trang1, trang2);
                // With no active record the language falls back to Vietnamese: "Việt" maps to "V"
                // two lines below.
                lan = "Việt";
                if (record != null)
                    lan = record.Cells["lan"].Value.ToString().Trim();
                lan = lan.Equals("Việt") ? "V" : "E";
                Microsoft.Win32.SaveFileDialog _filediaglg = new Microsoft.Win32.SaveFileDialog();
                _filediaglg.DefaultExt = ".xls";
                _filediaglg.Filter = "Excel files (*.xls)|*.xls";
                _filediaglg.Title = "Export Excel File To";
                // The default file name embeds the current short date, so the result depends on
                // the machine's culture settings.
                _filediaglg.FileName = String.Format("Ban thuyet minh bao cao tai chinh(TT99)({0})", DateTime.Now.ToShortDateString());
                if (_filediaglg.ShowDialog() == true)
                {
                    string filename = _filediaglg.FileName;
                    if (string.IsNullOrEmpty(filename)) return;
                    Workbook wb = new Workbook();
                    Worksheet ws = null;

                    // Unlike Xem, the range is not swapped here. Pages run upward from trang1 to
                    // trang2 inclusive.
                    for (int trang = trang1; trang <= trang2; trang++)
                    {
                        // Worksheet names follow the same pattern FilteData uses for table names:
                        // page 4 gives "P04".
                        string tenTrang = string.Format("P{0:00}", trang);
                        ws = wb.Worksheets.Add(tenTrang) as Worksheet;
                        int row = 0;
                        // dgw is indexed from zero, so page N reads dgw[N - 1]. Each page may hold
                        // several grids, written one below another on the same sheet.
                        for (int j = 0; j < StartUp.dgw[trang - 1].Length; j++)
                        {
                            XamDataGrid grid = StartUp.dgw[trang - 1][j];
                            for (int i = 0; i < grid.FieldLayouts[0].Fields.Count; i++)
                            {
                                // A field with a width gets width × 40 columns of sheet width; for
                                // example, 100 becomes 4000. A field without a width gets 4550.
                                object tmpWidth = grid.FieldLayouts[0].Fields[i].Width;
                                int iWidth = 0;
                                if (tmpWidth != null)
                                    iWidth = int.Parse(tmpWidth.ToString()) * 40;
                                else
                                    iWidth = 4550;

                                string fieldName = grid.FieldLayouts[0].Fields[i].Name.ToString();
                                ws.Rows[row].Cells[i].CellFormat.WrapText = ExcelDefaultableBoolean.True;
                                ws.Rows[row].Cells[i].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                ws.Rows[row].Cells[i].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;

                                // Page 1 gets a header row with formatting but no label and no
                                // fill. Its first visible rows come from the preamble rows
                                // FilteData adds.
                                if (trang != 1)
                                {
                                    ws.Rows[row].Cells[i].CellFormat.FillPatternForegroundColor = Color.FromArgb(224, 242, 224);
                                    ws.Rows[row].Cells[i].Value = grid.FieldLayouts[0].Fields[i].Label;
                                }

                                // Column widths only grow. When several grids on a sheet share a
                                // column index, the widest one wins.
                                if (iWidth > ws.Columns[i].Width)
                                    ws.Columns[i].Width = iWidth;

                                // These helper fields are hidden. Of the two text columns,
                                // chi_tieu stays visible for "V" and chi_tieu2 stays visible for
                                // "E".
                                if (fieldName.Equals("bac_ct") || fieldName.Equals("stt") || fieldName.Equals("ma_so") || fieldName.Equals("bold") || fieldName.Equals("kind") || fieldName.Equals("ma_so0"))
                                { ws.Columns[i].Hidden = true; }
                                if (fieldName.Equals("chi_tieu"))
                                { ws.Columns[i].Hidden = lan.Equals("E"); }
                                if (fieldName.Equals("chi_tieu2"))
                                { ws.Columns[i].Hidden = lan.Equals("V"); }
                            }
                            // Moves past the header row. This happens on page 1 too, even though
                            // that row has no labels.
                            row++;
                            // Finds the table FilteData built for this grid: page 3, grid 1 gives
                            // "P03_01".
                            DataTable tbl = dsdata.Tables[tenTrang + string.Format("_{0:00}", j)];

                            foreach (DataRow r in tbl.Rows)
                            {
                                // Only rows whose ket_xuat is "1" are written. The row counter
                                // advances only for them, so skipped rows leave no gaps.
                                if (r["ket_xuat"].ToString().Equals("1"))
                                {
                                    // Cells are matched by position. Table column i is written
                                    // under grid field i, which relies on FilteData having built
                                    // the columns in field order.
                                    for (int i = 0; i < tbl.Columns.Count; i++)
                                    {
                                        object tag = grid.FieldLayouts[0].Fields[i].Tag;
                                        if (tag != null)
                                            ws.Rows[row].Cells[i].CellFormat.FormatString = GetFormatString(tag);
                                        ws.Rows[row].Cells[i].Value = r[i];
                                        ws.Rows[row].Cells[i].CellFormat.WrapText = ExcelDefaultableBoolean.True;
                                        // A row whose bold value is "1" gets bold text in every
                                        // written cell.
                                        if (r["bold"].ToString().Trim() == "1")
                                        {
                                            ws.Rows[row].Cells[i].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                                        }

                                        if (trang == 1) //riêng trang 1
                                        {
                                            // The stt value 10000 is the title row FilteData adds
                                            // to page 1. Its non-empty cells are rewritten as bold
                                            // formatted text of height 300 and centred.
                                            if (r["stt"].ToString().Trim() == "10000") //để hiển thị đẹp
                                            {
                                                if (r[i].ToString().Length > 0)
                                                {
                                                    FormattedString fs = new FormattedString(r[i].ToString());
                                                    ws.Rows[row].Cells[i].Value = fs;
                                                    FormattedStringFont fsf = fs.GetFont(0, r[i].ToString().Length);
                                                    fsf.Bold = ExcelDefaultableBoolean.True;
                                                    fsf.Height = 300;
                                                    ws.Rows[row].Cells[i].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                                }
                                            }
                                            // The stt value 10001 marks the two period rows
                                            // FilteData adds to page 1. They are centred.
                                            if (r["stt"].ToString().Trim() == "10001") //để hiển thị đẹp
                                            {
                                                ws.Rows[row].Cells[i].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                            }
                                        }
                                    }
                                    row++;
                                }
                            }
                            // Frozen panes are switched on for every sheet, but the first row and
                            // first four columns are frozen only on pages other than 1, 2 and 8.
                            ws.DisplayOptions.PanesAreFrozen = true;
                            if (!(trang == 1 || trang == 2 || trang == 8))
                            {
                                ws.DisplayOptions.FrozenPaneSettings.FrozenRows = 1;
                                ws.DisplayOptions.FrozenPaneSettings.FrozenColumns = 4;
                            }
                        }
                    }

                    // The first sheet is selected before saving. The saved file is then opened
                    // through the shell with whatever program handles .xls files.
                    wb.WindowOptions.SelectedWorksheet = wb.Worksheets.ElementAt(0);
                    wb.Save(filename);
                    System.Diagnostics.Process.Start(filename);
                }
            }
            catch (Exception e)
            {
                // Failures anywhere above, including in FilteData or the save, end up here. The
                // method then returns normally.
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// Maps a field tag to a column kind. The three tags listed give "NUM"; a null tag or any
        /// other tag gives an empty string. FilteData uses "NUM" to type a column as Double.
        /// </summary>
        public static string GetDataType(object id)
        {
            if (id == null)
                return "";
            else
            {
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
        }

        /// <summary>
        /// Maps a field tag to an Excel number format. Two tags read formats held in StartUp; a
        /// null tag or an unknown tag gives an empty string.
        /// </summary>
        public static string GetFormatString(object tag)
        {
            if (tag == null)
                return "";
            else
            {
                switch (tag.ToString())
                {
                    case "M_IP_SL":
                        return StartUp.M_Ip_SL;
                    case "M_IP_TIEN":
                        // Excel format sections for positive, negative and zero values: 1234567
                        // shows as 1,234,567, -1234 shows as (1,234), and 0 shows as 0.
                        return "#,#;(#,#);0";
                    case "M_IP_TIEN_NT":
                        return StartUp.M_Ip_Tien_nt;
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Copies the rows every grid currently shows into a new DataSet, one table per grid, for
        /// pages trang1 to trang2. The grids in StartUp.dgw must already be loaded. The result's
        /// table names and column order are what Export relies on.
        /// </summary>
        public static DataSet FilteData(int trang1, int trang2)
        {
            DataSet tempDataS = new DataSet();
            for (int i = trang1; i <= trang2; i++)
            {
                for (int j = 0; j < StartUp.dgw[i - 1].Length; j++)
                {
                    XamDataGrid grid = StartUp.dgw[i - 1][j];
                    DataTable tempDt = new DataTable();
                    // For example, page 1, grid 0 gives "P01_00", and page 12, grid 3 gives
                    // "P12_03".
                    tempDt.TableName = string.Format("P{0:00}", i) + string.Format("_{0:00}", j);
                    // Columns follow the order of the first field layout. If two fields share a
                    // name, only the first gets a column, and that column's type and caption come
                    // from its field.
                    for (int n = 1; n < grid.FieldLayouts[0].Fields.Count + 1; n++)
                    {
                        DataColumn tempDc = new DataColumn();
                        tempDc.ColumnName = grid.FieldLayouts[0].Fields[n - 1].Name;
                        if (!tempDt.Columns.Contains(tempDc.ColumnName))
                        {
                            object tag = grid.FieldLayouts[0].Fields[n - 1].Tag;

                            if (GetDataType(tag) == "NUM")
                                tempDc.DataType = typeof(System.Double);
                            else
                                tempDc.DataType = typeof(System.String);

                            tempDc.Caption = grid.FieldLayouts[0].Fields[n - 1].Label.ToString();
                            tempDt.Columns.Add(tempDc);
                        }
                    }

                    DataRow tmpRow = null;
                    // Page 1 tables start with eight preamble rows, all with ket_xuat set to 1 so
                    // that Export writes them. The rows are: two lines of registration info, a
                    // blank line, the title (stt 10000), a blank line, the previous and current
                    // period lines (stt 10001), and a blank line. The grid must have bold,
                    // ket_xuat, chi_tieu, chi_tieu2 and stt fields.
                    if (i == 1)
                    {
                        tmpRow = tempDt.NewRow();
                        tmpRow["bold"] = 0;
                        tmpRow["ket_xuat"] = 1;
                        // Registration info rows 0 and 2 fill the first line and rows 4 and 6 fill
                        // the second. When GetRegInfo returns null, both lines stay blank.
                        if (StartupBase.SysObj.GetRegInfo() != null)
                        {
                            tmpRow["chi_tieu"] = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                            tmpRow["chi_tieu2"] = StartupBase.SysObj.GetRegInfo().Rows[2]["content"].ToString();
                        }
                        tempDt.Rows.Add(tmpRow);

                        tmpRow = tempDt.NewRow();
                        tmpRow["bold"] = 0;
                        tmpRow["ket_xuat"] = 1;
                        if (StartupBase.SysObj.GetRegInfo() != null)
                        {
                            tmpRow["chi_tieu"] = StartupBase.SysObj.GetRegInfo().Rows[4]["content"].ToString();
                            tmpRow["chi_tieu2"] = StartupBase.SysObj.GetRegInfo().Rows[6]["content"].ToString();
                        }
                        tempDt.Rows.Add(tmpRow);

                        tmpRow = tempDt.NewRow();
                        tmpRow["ket_xuat"] = 1;
                        tempDt.Rows.Add(tmpRow);

                        tmpRow = tempDt.NewRow();
                        tmpRow["stt"] = 10000;
                        tmpRow["ket_xuat"] = 1;
                        tmpRow["bold"] = 1;
                        tmpRow["chi_tieu"] = "BẢN THUYẾT MINH BÁO CÁO TÀI CHÍNH";
                        tmpRow["chi_tieu2"] = "INTERPRETATION OF FINANCIAL STATEMENT";
                        tempDt.Rows.Add(tmpRow);

                        tmpRow = tempDt.NewRow();
                        tmpRow["ket_xuat"] = 1;
                        tempDt.Rows.Add(tmpRow);

                        tmpRow = tempDt.NewRow();
                        tmpRow["stt"] = 10001;
                        tmpRow["bold"] = 0;
                        tmpRow["ket_xuat"] = 1;
                        // The previous period runs from _ngay_ct3 to _ngay_ct4 and the current
                        // period from _ngay_ct1 to _ngay_ct2. Both use short dates, so they depend
                        // on culture.
                        tmpRow["chi_tieu"] = "KỲ TRƯỚC TỪ NGÀY: " + StartUp._ngay_ct3.ToShortDateString() + " ĐẾN NGÀY: " + StartUp._ngay_ct4.ToShortDateString();
                        tmpRow["chi_tieu2"] = "PREVIOUS PERIOD FROM: " + StartUp._ngay_ct3.ToShortDateString() + " TO: " + StartUp._ngay_ct4.ToShortDateString();
                        tempDt.Rows.Add(tmpRow);

                        tmpRow = tempDt.NewRow();
                        tmpRow["stt"] = 10001;
                        tmpRow["ket_xuat"] = 1;
                        tmpRow["bold"] = 0;
                        tmpRow["chi_tieu"] = "KỲ NÀY TỪ NGÀY: " + StartUp._ngay_ct1.ToShortDateString() + " ĐẾN NGÀY: " + StartUp._ngay_ct2.ToShortDateString();
                        tmpRow["chi_tieu2"] = "CURRENT PERIOD FROM: " + StartUp._ngay_ct1.ToShortDateString() + " TO: " + StartUp._ngay_ct2.ToShortDateString();
                        tempDt.Rows.Add(tmpRow);

                        tmpRow = tempDt.NewRow();
                        tmpRow["ket_xuat"] = 1;
                        tempDt.Rows.Add(tmpRow);
                    }

                    // Only the records that pass the grid's current filter are copied, in record
                    // order.
                    var rows = grid.RecordManager.GetFilteredInDataRecords();
                    foreach (DataRecord record in rows)
                    {
                        System.Data.DataRowView rowViewTemp = record.DataItem as System.Data.DataRowView;
                        tmpRow = tempDt.NewRow();
                        // Each column index reads the record's cell at the same index. This
                        // matches only while the table has one column for each field.
                        for (int index = 0; index < tempDt.Columns.Count; index++)
                        {
                            tmpRow[tempDt.Columns[index].ColumnName] = record.Cells[index].Value;
                        }
                        tempDt.Rows.Add(tmpRow);

                        //Ghi Note vào datatable
                        if (rowViewTemp["noi_dung"].ToString().Trim() != "")
                        {
                            // A record with a non-blank noi_dung gets an extra row directly below
                            // it. The text goes in chi_tieu and ket_xuat is 1, but bold is not
                            // set. The record's data item must be a DataRowView with a noi_dung
                            // column.
                            DataRow row = tempDt.NewRow();
                            row["chi_tieu"] = rowViewTemp["noi_dung"];
                            row["ket_xuat"] = 1;
                            tempDt.Rows.Add(row);
                        }
                    }

                    tempDataS.Tables.Add(tempDt);
                }
            }
            return tempDataS;
        }


        /// <summary>
        /// Splits table_name's account columns into groups of eight. Each group becomes a table
        /// tbColumnN in DsPrint with the text columns, the account names as header1–8 and
        /// headerEN1–8, and the values as Column1–8. DsPrint must already hold "Dmtk", table_name
        /// and "tbColumn".
        /// </summary>
        private void GetDataTableVONCSH(string table_name)
        {
            int num_accs = 0;
            //fixcode ngày 14/06/2010: filte bỏ những tài khoản mà không có dòng tổng cộng
            DataTable _dmtk2 = DsPrint.Tables["Dmtk"].Clone();
            // The clone has Dmtk's columns but no rows. Only the accounts kept by the loop below
            // are added to it.
            _dmtk2.TableName = "Dmtk";

            DataRow[] _dr = DsPrint.Tables["Dmtk"].Select();
            foreach (DataRow _drow in _dr)
            {
                DataRow _row = _drow;
                // An account is kept when table_name has a column named "A" plus its trimmed tk,
                // or when its tk is "T_A" or "T_B". The original Dmtk order is preserved.
                if (DsPrint.Tables[table_name].Columns.Contains("A" + _row["tk"].ToString().Trim()) || _row["tk"].ToString().Trim().Equals("T_A") || _row["tk"].ToString().Trim().Equals("T_B"))
                {
                    _dmtk2.Rows.Add(_row.ItemArray);
                }
            }

            num_accs = _dmtk2.Rows.Count;

            // Number of full groups of eight. The remainder on the next line adds one more, partly
            // filled group.
            int num_stations = num_accs / 8; //Cứ 1 trạm tương ứng với 8 tài khoản

            int num_left_accs = num_accs % 8;

            string acc01 = "";
            string acc02 = "";
            string acc03 = "";
            string acc04 = "";
            string acc05 = "";
            string acc06 = "";
            string acc07 = "";
            string acc08 = "";
            string ten_tk = "";
            string ten_tk2 = "";
            string ten_tk3 = "";
            string ten_tk4 = "";
            string ten_tk5 = "";
            string ten_tk6 = "";
            string ten_tk7 = "";
            string ten_tk8 = "";
            string ten_tk9 = "";
            string ten_tk10 = "";
            string ten_tk11 = "";
            string ten_tk12 = "";
            string ten_tk13 = "";
            string ten_tk14 = "";
            string ten_tk15 = "";
            string ten_tk16 = "";


            // Runs ceil(count / 8) times. For example, 19 accounts give 2 full groups plus 3
            // leftovers, so 3 groups. The third group fills slots 1–3 from rows 16–18 and leaves
            // slots 4–8 null. Zero accounts give no groups and no tables.
            for (int num_stations_idx = 0; num_stations_idx < num_stations + (num_left_accs > 0 ? 1 : 0); num_stations_idx++)
            {
                // Each slot k reads row 8 × group + k, which supplies the Vietnamese name
                // (ten_tk), the English name (ten_tk2) and the column to read. A slot past the end
                // gets empty names and a null column.
                if (8 * num_stations_idx < _dmtk2.Rows.Count)
                {
                    ten_tk = _dmtk2.Rows[8 * num_stations_idx]["ten_tk"].ToString().Trim();
                    ten_tk9 = _dmtk2.Rows[8 * num_stations_idx]["ten_tk2"].ToString().Trim();
                    // The last kept row always reads column "T_A", whatever its own tk is. With 19
                    // rows, row 18 maps to "T_A". Every other row maps to "A" plus its tk.
                    if (8 * num_stations_idx == _dmtk2.Rows.Count - 1)
                        acc01 = "T_A";
                    else
                        acc01 = "A" + _dmtk2.Rows[8 * num_stations_idx]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk = "";
                    ten_tk9 = "";
                    acc01 = null;
                }
                if (8 * num_stations_idx + 1 < _dmtk2.Rows.Count)
                {
                    ten_tk2 = _dmtk2.Rows[8 * num_stations_idx + 1]["ten_tk"].ToString().Trim();
                    ten_tk10 = _dmtk2.Rows[8 * num_stations_idx + 1]["ten_tk2"].ToString().Trim();
                    if (8 * num_stations_idx + 1 == _dmtk2.Rows.Count - 1)
                        acc02 = "T_A";
                    else
                        acc02 = "A" + _dmtk2.Rows[8 * num_stations_idx + 1]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk2 = "";
                    ten_tk10 = "";
                    acc02 = null;
                }
                if (8 * num_stations_idx + 2 < _dmtk2.Rows.Count)
                {
                    ten_tk3 = _dmtk2.Rows[8 * num_stations_idx + 2]["ten_tk"].ToString().Trim();
                    ten_tk11 = _dmtk2.Rows[8 * num_stations_idx + 2]["ten_tk2"].ToString().Trim();
                    if (8 * num_stations_idx + 2 == _dmtk2.Rows.Count - 1)
                        acc03 = "T_A";
                    else
                        acc03 = "A" + _dmtk2.Rows[8 * num_stations_idx + 2]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk3 = "";
                    ten_tk11 = "";
                    acc03 = null;
                }
                if (8 * num_stations_idx + 3 < _dmtk2.Rows.Count)
                {
                    ten_tk4 = _dmtk2.Rows[8 * num_stations_idx + 3]["ten_tk"].ToString().Trim();
                    ten_tk12 = _dmtk2.Rows[8 * num_stations_idx + 3]["ten_tk2"].ToString().Trim();
                    if (8 * num_stations_idx + 3 == _dmtk2.Rows.Count - 1)
                        acc04 = "T_A";
                    else
                        acc04 = "A" + _dmtk2.Rows[8 * num_stations_idx + 3]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk4 = "";
                    ten_tk12 = "";
                    acc04 = null;
                }
                if (8 * num_stations_idx + 4 < _dmtk2.Rows.Count)
                {
                    ten_tk5 = _dmtk2.Rows[8 * num_stations_idx + 4]["ten_tk"].ToString().Trim();
                    ten_tk13 = _dmtk2.Rows[8 * num_stations_idx + 4]["ten_tk2"].ToString().Trim();
                    if (8 * num_stations_idx + 4 == _dmtk2.Rows.Count - 1)
                        acc05 = "T_A";
                    else
                        acc05 = "A" + _dmtk2.Rows[8 * num_stations_idx + 4]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk5 = "";
                    ten_tk13 = "";
                    acc05 = null;
                }
                if (8 * num_stations_idx + 5 < _dmtk2.Rows.Count)
                {
                    ten_tk6 = _dmtk2.Rows[8 * num_stations_idx + 5]["ten_tk"].ToString().Trim();
                    ten_tk14 = _dmtk2.Rows[8 * num_stations_idx + 5]["ten_tk2"].ToString().Trim();
                    if (8 * num_stations_idx + 5 == _dmtk2.Rows.Count - 1)
                        acc06 = "T_A";
                    else
                        acc06 = "A" + _dmtk2.Rows[8 * num_stations_idx + 5]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk6 = "";
                    ten_tk14 = "";
                    acc06 = null;
                }
                if (8 * num_stations_idx + 6 < _dmtk2.Rows.Count)
                {
                    ten_tk7 = _dmtk2.Rows[8 * num_stations_idx + 6]["ten_tk"].ToString().Trim();
                    ten_tk15 = _dmtk2.Rows[8 * num_stations_idx + 6]["ten_tk2"].ToString().Trim();
                    if (8 * num_stations_idx + 6 == _dmtk2.Rows.Count - 1)
                        acc07 = "T_A";
                    else
                        acc07 = "A" + _dmtk2.Rows[8 * num_stations_idx + 6]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk7 = "";
                    ten_tk15 = "";
                    acc07 = null;
                }
                if (8 * num_stations_idx + 7 < _dmtk2.Rows.Count)
                {
                    ten_tk8 = _dmtk2.Rows[8 * num_stations_idx + 7]["ten_tk"].ToString().Trim();
                    ten_tk16 = _dmtk2.Rows[8 * num_stations_idx + 7]["ten_tk2"].ToString().Trim();
                    if (8 * num_stations_idx + 7 == _dmtk2.Rows.Count - 1)
                        acc08 = "T_A";
                    else
                        acc08 = "A" + _dmtk2.Rows[8 * num_stations_idx + 7]["tk"].ToString().Trim();
                }
                else
                {
                    ten_tk8 = "";
                    ten_tk16 = "";
                    acc08 = null;
                }



                DataTable _dt = new DataTable();


                // Slots fill in order, so the first null marks the end of the group. ToTable with
                // true keeps distinct rows only, so rows that are identical across the chosen
                // columns collapse into one.
                if (acc01 == null)
                    _dt = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2").Copy();
                else if (acc02 == null)
                    _dt = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", acc01).Copy();
                else if (acc03 == null)
                    _dt = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", acc01, acc02).Copy();
                else if (acc04 == null)
                    _dt = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", acc01, acc02, acc03).Copy();
                else if (acc05 == null)
                    _dt = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", acc01, acc02, acc03, acc04).Copy();
                else if (acc06 == null)
                    _dt = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", acc01, acc02, acc03, acc04, acc05).Copy();
                else if (acc07 == null)
                    _dt = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", acc01, acc02, acc03, acc04, acc05, acc06).Copy();
                else if (acc08 == null)
                    _dt = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", acc01, acc02, acc03, acc04, acc05, acc06, acc07).Copy();
                else
                    _dt = DsPrint.Tables[table_name].DefaultView.ToTable(true, "bold", "chi_tieu", "chi_tieu2", acc01, acc02, acc03, acc04, acc05, acc06, acc07, acc08).Copy();


                DataRow _header;
                // Copy followed by Clear keeps the tbColumn schema (bold, the two text columns and
                // Column1–8) without its rows. The sixteen header columns are then added.
                DataTable _tbColumn = DsPrint.Tables["tbColumn"].Copy();
                _tbColumn.Clear();
                _tbColumn.Columns.Add("header1");
                _tbColumn.Columns.Add("header2");
                _tbColumn.Columns.Add("header3");
                _tbColumn.Columns.Add("header4");
                _tbColumn.Columns.Add("header5");
                _tbColumn.Columns.Add("header6");
                _tbColumn.Columns.Add("header7");
                _tbColumn.Columns.Add("header8");

                _tbColumn.Columns.Add("headerEN1");
                _tbColumn.Columns.Add("headerEN2");
                _tbColumn.Columns.Add("headerEN3");
                _tbColumn.Columns.Add("headerEN4");
                _tbColumn.Columns.Add("headerEN5");
                _tbColumn.Columns.Add("headerEN6");
                _tbColumn.Columns.Add("headerEN7");
                _tbColumn.Columns.Add("headerEN8");

                // Group N is stored as "tbColumnN", replacing any table of that name left by an
                // earlier run so the name can be added again.
                _tbColumn.TableName = ("tbColumn" + num_stations_idx.ToString());
                if (!(DsPrint.Tables.IndexOf("tbColumn" + num_stations_idx.ToString()) == -1))
                {
                    DsPrint.Tables.Remove("tbColumn" + num_stations_idx.ToString());
                }
                DsPrint.Tables.Add(_tbColumn);



                // Every output row repeats the group's account names in the header columns. Slots
                // without an account leave their header and ColumnN empty.
                foreach (DataRow dr in _dt.Rows)
                {
                    _header = _tbColumn.NewRow();
                    _header["bold"] = dr["bold"];
                    _header["chi_tieu"] = dr["chi_tieu"];
                    _header["chi_tieu2"] = dr["chi_tieu2"];
                    if (acc01 != null)
                    {
                        _header["header1"] = ten_tk.Trim();
                        _header["headerEN1"] = ten_tk9.Trim();
                        _header["Column1"] = dr[acc01];
                    }
                    if (acc02 != null)
                    {
                        _header["header2"] = ten_tk2.Trim();
                        _header["headerEN2"] = ten_tk10.Trim();
                        _header["Column2"] = dr[acc02];
                    }
                    if (acc03 != null)
                    {
                        _header["header3"] = ten_tk3.Trim();
                        _header["headerEN3"] = ten_tk11.Trim();
                        _header["Column3"] = dr[acc03];
                    }
                    if (acc04 != null)
                    {
                        _header["header4"] = ten_tk4.Trim();
                        _header["headerEN4"] = ten_tk12.Trim();
                        _header["Column4"] = dr[acc04];
                    }
                    if (acc05 != null)
                    {
                        _header["header5"] = ten_tk5.Trim();
                        _header["headerEN5"] = ten_tk13.Trim();
                        _header["Column5"] = dr[acc05];
                    }
                    if (acc06 != null)
                    {
                        _header["header6"] = ten_tk6.Trim();
                        _header["headerEN6"] = ten_tk14.Trim();
                        _header["Column6"] = dr[acc06];
                    }
                    if (acc07 != null)
                    {
                        _header["header7"] = ten_tk7.Trim();
                        _header["headerEN7"] = ten_tk15.Trim();
                        _header["Column7"] = dr[acc07];
                    }
                    if (acc08 != null)
                    {
                        _header["header8"] = ten_tk8.Trim();
                        _header["headerEN8"] = ten_tk16.Trim();
                        _header["Column8"] = dr[acc08];
                    }
                    _tbColumn.Rows.Add(_header);
                }

            }
        }

        /// <summary>
        /// Exports the chosen pages to PDF through Xem with tag 2. Unlike the preview and print
        /// buttons, it does not read the active report record or set lan.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            Xem(2, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }
    }
}
