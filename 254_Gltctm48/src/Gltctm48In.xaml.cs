/*
 * Runs a print dialog for a report set split into parts, held in tables named P01, P02 and so on
 * and listed in a report grid (GridSearch) bound to DsPrint. Double-click, view and print all go
 * through Xem. Xem filters P01–P08 to rows marked in_ck = 1, then previews or prints either the
 * whole set (mode "1") or a range of parts (mode "2"), writing a running page number into tblInfo.
 * It then restores the filters and closes the form. The Excel button calls the static Export,
 * which builds a DataSet with FilteData from the grids in StartUp.dgw and writes one worksheet per
 * part. The static field lan carries the language ("V" or "E") from the selected grid record into
 * Export's column hiding.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using JalroTra;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using Infragistics.Excel;
using System.Diagnostics;
using SmErrorLib;
using System.Windows.Interop;
using SmReport;

namespace Gltctm48
{
    /// <summary>
    /// Interaction logic for Gltctm48In.xaml
    /// </summary>
    public partial class Gltctm48In : JalroTra.Form
    {
        #region Kieu_InProperty
        /// <summary>
        /// Print mode: "1" prints the whole set at once, "2" gives part-by-part output over a page
        /// range. The default is "2", and the constructor overwrites it from StartUp.
        /// </summary>
        public static readonly DependencyProperty Kieu_InProperty = DependencyProperty.Register(
            "Kieu_In", typeof(string), typeof(Gltctm48In),
            new UIPropertyMetadata("2", OnKieuInChanged)
        );
        #endregion

        #region Trang1Property
        /// <summary>
        /// Start of the part range, default 1. The button handlers take the actual range from
        /// txtTrang1.nValue and txtTrang2.nValue.
        /// </summary>
        public static readonly DependencyProperty Trang1Property = DependencyProperty.Register(
            "Trang1", typeof(int), typeof(Gltctm48In),
            new UIPropertyMetadata(1)
        );
        #endregion
        #region Trang2Property
        /// <summary>
        /// End of the part range, default 1.
        /// </summary>
        public static readonly DependencyProperty Trang2Property = DependencyProperty.Register(
            "Trang2", typeof(int), typeof(Gltctm48In),
            new UIPropertyMetadata(1)
        );
        #endregion

        /// <summary>
        /// Language code shared with the static Export. It is "V" when the selected record's lan
        /// cell is "Việt", otherwise "E". Export uses it to hide one of the two caption columns.
        /// </summary>
        static String lan = "V";
        /// <summary>
        /// Report group name; the constructor replaces it with rep_file from the command info. Xem
        /// matches report names as this prefix plus "P" and a two-digit part number.
        /// </summary>
        string rep_file = "QD48GLTCTM";
        public Gltctm48In()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);

            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;
            // The same value feeds the grid's report group and the local prefix used by Xem.
            GridSearch.ReportGroupName = rep_file = StartUp.drCommandInfo["rep_file"].ToString().Trim();
            Kieu_In = StartUp.Kieu_In;
        }
        public DataTable tbHeader, tbColumn;
        public DataSet DsPrint = new DataSet();
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid and Xem share this DataSet, so filters set through GridSearch.DSource act
            // on DsPrint. It must hold tblInfo and tables P01–P08 before any Xem call.
            GridSearch.DSource = DsPrint;
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            this.txtKieuIn.Text = Kieu_In;
        }
        /// <summary>
        /// A double-click previews only the clicked part.
        /// </summary>
        void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataRecord dr = GridSearch.XGReport.ActiveRecord as DataRecord;
            lan = dr.Cells["lan"].Value.ToString().Trim();
            lan = lan.Equals("Việt") ? "V" : "E";
            string report = dr.Cells["report"].Value.ToString().Trim();
            int trang = 1;
            // In mode "2" the part number comes from the last two characters of the report name,
            // so "...P03" gives 3 and Xem runs for part 3 alone. In mode "1" the whole set is
            // previewed and the 1..1 range is ignored.
            if (Kieu_In != "1")
                trang = int.Parse(report.Substring(report.Length - 2, 2));
            Xem(true, trang, trang);
        }
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                return;
            }
        }
        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        void Xem(bool isPreview, int tutrang, int dentrang)
        {
            // The mode is saved back to StartUp and into tblInfo so the report layout can read it.
            StartUp.Kieu_In = Kieu_In;
            DsPrint.Tables["tblInfo"].Rows[0]["kieu_in"] = Kieu_In;
            // The current row filter of every table is saved in table order so it can be restored
            // by index after output. The P01–P08 filters below limit output to rows flagged in_ck
            // = 1.
            List<string> list = new List<string>();
            for (int k = 0; k < GridSearch.DSource.Tables.Count; k++)
                list.Add(GridSearch.DSource.Tables[k].DefaultView.RowFilter);
            GridSearch.DSource.Tables["P01"].DefaultView.RowFilter = "in_ck = 1";
            GridSearch.DSource.Tables["P02"].DefaultView.RowFilter = "in_ck = 1";
            GridSearch.DSource.Tables["P03"].DefaultView.RowFilter = "in_ck = 1";
            GridSearch.DSource.Tables["P04"].DefaultView.RowFilter = "in_ck = 1";
            GridSearch.DSource.Tables["P05"].DefaultView.RowFilter = "in_ck = 1";
            GridSearch.DSource.Tables["P06"].DefaultView.RowFilter = "in_ck = 1";
            GridSearch.DSource.Tables["P07"].DefaultView.RowFilter = "in_ck = 1";
            GridSearch.DSource.Tables["P08"].DefaultView.RowFilter = "in_ck = 1";
            // In mode "1" one call covers the whole set and the page range is ignored.
            if (Kieu_In == "1")
            {
                if (isPreview)
                    GridSearch.V_Xem(false);
                else
                    GridSearch.V_In(1);
            }
            else
            {
                // trang is the page offset written to tblInfo.so_trang. tongTrang holds the page
                // count of the previously activated part.
                int trang = 1;
                int tongTrang = 0;
                DsPrint.Tables["tblInfo"].Rows[0]["ngay_gio_in"] = DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToString("HH:mm:ss");
                // The loop starts at part 1 even when tutrang is higher, so the page counts of
                // earlier parts still add into so_trang. Parts without a matching grid record are
                // skipped and leave the offset unchanged.
                for (int i = 1; i <= dentrang; i++)
                {
                    var x = GridSearch.XGReport.Records.FirstOrDefault(
                            xx => ((xx as DataRecord).DataItem as DataRowView)["report"].ToString().Trim() == string.Format("{0}P{1:00}", rep_file, i)
                        );
                    if (x == null)
                        continue;

                    GridSearch.XGReport.ActiveRecord = x;
                    // The first part gets trang + 0 - 1 = 0, and each later part found adds the
                    // previous part's page count. Example: if P01 has 3 pages and P02 has 2,
                    // so_trang is 0 for P01, 3 for P02 and 5 for P03.
                    if (i == 1)
                        trang = trang + tongTrang - 1;
                    else
                        trang = trang + tongTrang;
                    DsPrint.Tables["tblInfo"].Rows[0]["so_trang"] = trang;

                    // Only parts in tutrang..dentrang are output; the others just contribute their
                    // page count.
                    if (i >= tutrang && i <= dentrang)
                    {
                        if (isPreview)
                            GridSearch.V_Xem(true);
                        else
                            GridSearch.V_In(1);
                    }
                    // Read after the part was made the active record, so it counts that part's
                    // pages.
                    tongTrang = GridSearch.GetPageCount();
                }
            }

            // Restores the saved filters, matched by table index.
            for (int k = 0; k < GridSearch.DSource.Tables.Count; k++)
                GridSearch.DSource.Tables[k].DefaultView.RowFilter = list[k];
            // The form closes after every preview or print.
            Close();
        }
        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without an active record. Otherwise the range comes from the two
            // page boxes.
            DataRecord dr = GridSearch.XGReport.ActiveRecord as DataRecord;
            if (dr == null)
                return;
            lan = dr.Cells["lan"].Value.ToString().Trim();
            lan = lan.Equals("Việt") ? "V" : "E";
            Xem(true, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            DataRecord dr = GridSearch.XGReport.ActiveRecord as DataRecord;
            if (dr == null)
                return;
            lan = dr.Cells["lan"].Value.ToString().Trim();
            lan = lan.Equals("Việt") ? "V" : "E";
            Xem(false, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }
        public String Kieu_In
        {
            get { return (String)GetValue(Kieu_InProperty); }
            set { SetValue(Kieu_InProperty, value); }
        }
        private static void OnKieuInChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void txtKieuIn_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank mode falls back to "1" before the dependency property is updated.
            if (txtKieuIn.Text.Trim().Length == 0)
                txtKieuIn.Text = "1";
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
        private void txtKieuIn_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The page boxes are editable only in mode "2", the only mode that uses the range.
            txtTrang1.IsEnabled = this.txtKieuIn.Text.Trim() == "2";
            txtTrang2.IsEnabled = this.txtKieuIn.Text.Trim() == "2";
        }
        private void txtTrang2_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtTrang2.SelectAll();
        }
        private void txtTrang1_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtTrang1.SelectAll();
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            // The record may be null; Export then defaults to Vietnamese.
            Export(GridSearch.XGReport.ActiveRecord as DataRecord, (int)txtTrang1.nValue, (int)txtTrang2.nValue);
        }
        /// <summary>
        /// Writes parts trang1..trang2 to an .xls workbook the user picks, one sheet per part named
        /// P01, P02 and so on, then opens the saved file. Part i takes its formats, widths and
        /// field names from grid StartUp.dgw[i - 1]. Table column col lines up with field col
        /// because FilteData builds the columns in field order. Any exception goes to
        /// ErrorLog.CatchMessage.
        /// </summary>
        public static void Export(Infragistics.Windows.DataPresenter.DataRecord record, int trang1, int trang2)
        {
            try
            {
                DataSet xmlDochuyen = FilteData(trang1, trang2);
                // Set before the record is read, so a null record yields "V".
                lan = "Việt";
                if (record != null)
                    lan = record.Cells["lan"].Value.ToString().Trim();
                lan = lan.Equals("Việt") ? "V" : "E";



                Microsoft.Win32.SaveFileDialog oDialog = new Microsoft.Win32.SaveFileDialog();
                oDialog.DefaultExt = ".xls";
                oDialog.Filter = "Excel files (*.xls)|*.xls";
                oDialog.Title = "Export Excel File To";
                oDialog.FileName = string.Format("Ban thuyet minh bao cao tai chinh(QD48)({0})", DateTime.Now.ToShortDateString());
                if (oDialog.ShowDialog() == true)
                {
                    string FileToExport = oDialog.FileName;
                    if (string.IsNullOrEmpty(FileToExport))
                        return;

                    Workbook xlsx = new Workbook();
                    Worksheet sheetX = null;
                    for (int i = trang1; i <= trang2; i++)
                    {
                        string tableName = string.Format("P{0:00}", i);
                        sheetX = xlsx.Worksheets.Add(xmlDochuyen.Tables[tableName].TableName);
                        for (int col = 0; col < xmlDochuyen.Tables[tableName].Columns.Count; col++)
                        {
                            // Tags M_IP_SL, M_IP_TIEN and M_IP_TIEN_NT get a number format from
                            // GetFormatString; any other tag gives an empty format.
                            object tag = StartUp.dgw[i - 1].FieldLayouts[0].Fields[col].Tag;
                            if (tag != null)
                                sheetX.Columns[col].CellFormat.FormatString = GetFormatString(tag);

                            object width = StartUp.dgw[i - 1].FieldLayouts[0].Fields[col].Width;
                            // The grid width is scaled by 50 on part 1 and by 40 elsewhere. With
                            // no width set, columns from index 5 on, or every column of part 11,
                            // get 4550; the rest stay 0.
                            int wid = 0;
                            if (width != null)
                                if (i == 1)
                                    wid = int.Parse(width.ToString()) * 50;
                                else
                                    wid = int.Parse(width.ToString()) * 40;
                            else
                            {
                                if (i == 11 || col >= 5)
                                    wid = 4550;
                            }
                            string field = StartUp.dgw[i - 1].FieldLayouts[0].Fields[col].Name.ToString();

                            // Row 0 is the header row. It is formatted on every sheet but gets
                            // captions and a fill colour only on parts other than 1, whose title
                            // rows come from FilteData.
                            sheetX.Rows[0].Cells[col].CellFormat.WrapText = ExcelDefaultableBoolean.True;
                            sheetX.Rows[0].Cells[col].CellFormat.Alignment = HorizontalCellAlignment.Center;
                            sheetX.Rows[0].Cells[col].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                            if (i != 1)
                            {
                                sheetX.Rows[0].Cells[col].CellFormat.FillPatternForegroundColor = System.Drawing.Color.FromArgb(224, 242, 224);
                                sheetX.Rows[0].Cells[col].Value = xmlDochuyen.Tables[tableName].Columns[col].Caption.ToString();
                            }

                            sheetX.Columns[col].Width = wid;
                            // Helper fields are always hidden. Of the two caption columns,
                            // chi_tieu shows for "V" and chi_tieu2 for "E". Part 2 also hides tk
                            // and cach_tinh.
                            if (field.Equals("bac_ct") || field.Equals("stt") || field.Equals("ma_so") || field.Equals("bold") || field.Equals("kind") || field.Equals("ma_so0"))
                                sheetX.Columns[col].Hidden = true;
                            if (field.Equals("chi_tieu"))
                                sheetX.Columns[col].Hidden = lan.Equals("E");
                            if (field.Equals("chi_tieu2"))
                                sheetX.Columns[col].Hidden = lan.Equals("V");
                            if (i == 2)
                            {
                                if (field.Equals("tk"))
                                    sheetX.Columns[col].Hidden = true;
                                if (field.Equals("cach_tinh"))
                                    sheetX.Columns[col].Hidden = true;
                            }

                        }
                        // Data starts at row 1, below the header row.
                        int row = 1;
                        foreach (DataRow xx in xmlDochuyen.Tables[tableName].Rows)
                        {
                            for (int col = 0; col < xmlDochuyen.Tables[tableName].Columns.Count; col++)
                            {
                                sheetX.Rows[row].Cells[col].Value = xx[col];
                                sheetX.Rows[row].Cells[col].CellFormat.WrapText = ExcelDefaultableBoolean.True;
                                // A bold value of "1" bolds the whole row, so every exported table
                                // must have a bold column.
                                if (xx["bold"].ToString().Trim() == "1")
                                {
                                    sheetX.Rows[row].Cells[col].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                                }
                                if (i == 1)
                                {
                                    // On part 1, stt 10000 marks the title row from FilteData,
                                    // shown centred in bold at font height 300. stt 10001 marks
                                    // the period lines, which are centred.
                                    if (xx["stt"].ToString().Trim() == "10000")
                                    {
                                        if (xx[col].ToString().Length > 0)
                                        {
                                            FormattedString t6 = new FormattedString(xx[col].ToString());
                                            sheetX.Rows[row].Cells[col].Value = t6;
                                            FormattedStringFont fsTemp5 = t6.GetFont(0, xx[col].ToString().Length);
                                            fsTemp5.Bold = ExcelDefaultableBoolean.True;
                                            fsTemp5.Height = 300;
                                            sheetX.Rows[row].Cells[col].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                        }
                                    }
                                    if (xx["stt"].ToString().Trim() == "10001")
                                    {
                                        sheetX.Rows[row].Cells[col].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                    }
                                }
                            }
                            row++;
                        }
                        // Part 1 gets no frozen rows or columns. Other parts freeze the header row
                        // and the first four columns.
                        sheetX.DisplayOptions.PanesAreFrozen = true;
                        if (i != 1)
                        {
                            sheetX.DisplayOptions.FrozenPaneSettings.FrozenRows = 1;
                            sheetX.DisplayOptions.FrozenPaneSettings.FrozenColumns = 4;
                        }
                    }
                    // The first sheet is the one selected when the file opens. Process.Start then
                    // opens the file with its associated application.
                    xlsx.WindowOptions.SelectedWorksheet = xlsx.Worksheets.ElementAt(0);
                    xlsx.Save(FileToExport);
                    Process.Start(FileToExport);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Maps a field tag to "NUM" for the three numeric tags and "" otherwise. FilteData uses
        /// this to type those columns as double.
        /// </summary>
        public static string GetDataType(object id)
        {
            if (id == null)
                return "";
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
        /// Returns the Excel number format for a field tag. M_IP_TIEN uses a fixed format with
        /// thousands separators, negatives in parentheses and zero shown as 0. The quantity and
        /// foreign-currency formats come from StartUp.
        /// </summary>
        public static string GetFormatString(object tag)
        {
            if (tag == null)
                return "";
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
        /// Builds one table P{i:00} per part in trang1..trang2, mirroring the fields of grid
        /// StartUp.dgw[i - 1]. Each column takes its name from the field, its type from the field
        /// tag (double for numeric tags, else string) and its caption from the field label. Part 1
        /// gets leading title rows and parts 2, 3, 4 and 6 a bold section heading, then every grid
        /// record is copied. Part 1 needs bold, stt, chi_tieu and chi_tieu2 columns.
        /// </summary>
        public static DataSet FilteData(int trang1, int trang2)
        {
            DataSet xmlDochuyen = new DataSet();
            for (int i = trang1; i <= trang2; i++)
            {

                DataTable dtDochuyen = new DataTable();
                dtDochuyen.TableName = string.Format("P{0:00}", i);
                for (int j = 1; j < StartUp.dgw[i - 1].FieldLayouts[0].Fields.Count + 1; j++)
                {
                    DataColumn col = new DataColumn();
                    col.ColumnName = StartUp.dgw[i - 1].FieldLayouts[0].Fields[j - 1].Name;
                    var k = StartUp.dgw[i - 1].FieldLayouts[0].Fields[j - 1].Tag;
                    if (GetDataType(k) == "NUM")
                        col.DataType = typeof(double);
                    else
                        col.DataType = typeof(string);
                    col.Caption = StartUp.dgw[i - 1].FieldLayouts[0].Fields[j - 1].Label.ToString();
                    dtDochuyen.Columns.Add(col);
                }

                DataTable dtRegInformation = JalroTra.StartupBase.SysObj.GetRegInfo();
                DataRow rw = null;
                //Them cac record tieu de
                if (i == 1)
                {
                    // Part 1 gets nine leading rows: company name, address, blank, title (stt
                    // 10000, bold), blank, two period lines (stt 10001), blank. Name and address
                    // come from system variables, in upper case, for chi_tieu and chi_tieu2.
                    rw = dtDochuyen.NewRow();
                    rw[dtDochuyen.Columns["bold"].ColumnName] = 0;
                    rw[dtDochuyen.Columns["chi_tieu"].ColumnName] = JalroTra.StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString().ToUpper();
                    rw[dtDochuyen.Columns["chi_tieu2"].ColumnName] = JalroTra.StartupBase.SysObj.GetSysVar2("M_Ten_CTY").ToString().ToUpper();
                    // When registration info exists, its content rows 1 and 2 override the name,
                    // and rows 5 and 6 override the address below. A missing row throws, the error
                    // is ignored, and the system-variable text stays.
                    try
                    {
                        if (dtRegInformation != null)
                        {
                            rw[dtDochuyen.Columns["chi_tieu"].ColumnName] = dtRegInformation.Rows[1]["content"].ToString();
                            rw[dtDochuyen.Columns["chi_tieu2"].ColumnName] = dtRegInformation.Rows[2]["content"].ToString();
                        }

                    }
                    catch (Exception)
                    {
                    }
                    dtDochuyen.Rows.Add(rw);

                    rw = dtDochuyen.NewRow();
                    rw[dtDochuyen.Columns["bold"].ColumnName] = 0;
                    rw[dtDochuyen.Columns["chi_tieu"].ColumnName] = JalroTra.StartupBase.SysObj.GetSysVar("M_DIA_CHI").ToString().ToUpper();
                    rw[dtDochuyen.Columns["chi_tieu2"].ColumnName] = JalroTra.StartupBase.SysObj.GetSysVar2("M_DIA_CHI").ToString().ToUpper();
                    try
                    {
                        if (dtRegInformation != null)
                        {
                            rw[dtDochuyen.Columns["chi_tieu"].ColumnName] = dtRegInformation.Rows[5]["content"].ToString();
                            rw[dtDochuyen.Columns["chi_tieu2"].ColumnName] = dtRegInformation.Rows[6]["content"].ToString();
                        }

                    }
                    catch (Exception)
                    {
                    }
                    dtDochuyen.Rows.Add(rw);

                    rw = dtDochuyen.NewRow();
                    dtDochuyen.Rows.Add(rw);

                    rw = dtDochuyen.NewRow();
                    rw[dtDochuyen.Columns["stt"].ColumnName] = 10000;
                    rw[dtDochuyen.Columns["bold"].ColumnName] = 1;
                    rw[dtDochuyen.Columns["chi_tieu"].ColumnName] = "BẢN THUYẾT MINH BÁO CÁO TÀI CHÍNH";
                    rw[dtDochuyen.Columns["chi_tieu2"].ColumnName] = "INTERPRETATION OF FINANCIAL STATEMENT";
                    dtDochuyen.Rows.Add(rw);

                    rw = dtDochuyen.NewRow();
                    dtDochuyen.Rows.Add(rw);

                    rw = dtDochuyen.NewRow();
                    rw[dtDochuyen.Columns["stt"].ColumnName] = 10001;
                    rw[dtDochuyen.Columns["bold"].ColumnName] = 0;
                    rw[dtDochuyen.Columns["chi_tieu"].ColumnName] = "KỲ TRƯỚC TỪ NGÀY: " + StartUp._ngay_ct1.ToShortDateString() + " ĐẾN NGÀY: " + StartUp._ngay_ct2.ToShortDateString();
                    rw[dtDochuyen.Columns["chi_tieu2"].ColumnName] = "PREVIOUS PERIOD FROM: " + StartUp._ngay_ct1.ToShortDateString() + " TO: " + StartUp._ngay_ct2.ToShortDateString();
                    dtDochuyen.Rows.Add(rw);

                    rw = dtDochuyen.NewRow();
                    rw[dtDochuyen.Columns["stt"].ColumnName] = 10001;
                    rw[dtDochuyen.Columns["bold"].ColumnName] = 0;
                    rw[dtDochuyen.Columns["chi_tieu"].ColumnName] = "KỲ NÀY TỪ NGÀY: " + StartUp._ngay_ct1.ToShortDateString() + " ĐẾN NGÀY: " + StartUp._ngay_ct2.ToShortDateString();
                    rw[dtDochuyen.Columns["chi_tieu2"].ColumnName] = "CURRENT PERIOD FROM: " + StartUp._ngay_ct1.ToShortDateString() + " TO: " + StartUp._ngay_ct2.ToShortDateString();
                    dtDochuyen.Rows.Add(rw);

                    rw = dtDochuyen.NewRow();
                    dtDochuyen.Rows.Add(rw);
                }

                // A bold section heading row is added for parts 2, 3, 4 and 6 only.
                if (i == 2 || i == 3 || i == 4 || i == 6)
                {
                    rw = dtDochuyen.NewRow();
                    rw[dtDochuyen.Columns["bold"].ColumnName] = 1;
                    string chi_tieu = string.Empty;
                    string chi_tieu2 = string.Empty;
                    switch (i)
                    {
                        case 2:
                            chi_tieu = "III - Thông tin bổ sung cho các khoản mục trình bày trong Bảng cân đối kế toán";
                            chi_tieu2 = "III - Additional information of items present in balance sheet";
                            break;
                        case 3:
                            chi_tieu = "03 - Tăng, giảm tài sản cố định hữu hình";
                            chi_tieu2 = "03 - Tangible fixed asset increase/decrease";
                            break;
                        case 4:
                            chi_tieu = "04 - Tăng, giảm tài sản cố định vô hình";
                            chi_tieu2 = "04 - Intangible fixed assets increase/decrease";
                            break;
                        case 6:
                            chi_tieu = "07 - Tình hình tăng, giảm nguồn vốn chủ sở hữu";
                            chi_tieu2 = "07 - Owner's equity fluctuation sheet";
                            break;
                        default:
                            break;
                    }
                    rw[dtDochuyen.Columns["chi_tieu"].ColumnName] = chi_tieu;
                    rw[dtDochuyen.Columns["chi_tieu2"].ColumnName] = chi_tieu2;
                    dtDochuyen.Rows.Add(rw);


                }

                // Cells are copied by position, so cell k of each record must match column k. On
                // P01, a non-empty noi_dung adds an extra row holding that text in chi_tieu only.
                for (int j = 0; j < StartUp.dgw[i - 1].Records.Count; j++)
                {
                    DataRecord rc = StartUp.dgw[i - 1].Records[j] as DataRecord;
                    DataRowView rv = rc.DataItem as DataRowView;
                    rw = dtDochuyen.NewRow();
                    for (int k = 0; k < dtDochuyen.Columns.Count; k++)
                    {
                        rw[dtDochuyen.Columns[k].ColumnName] = rc.Cells[k].Value;
                    }
                    dtDochuyen.Rows.Add(rw);
                    if (dtDochuyen.TableName == "P01" && rv["noi_dung"].ToString().Trim() != "")
                    {

                        DataRow rw1 = dtDochuyen.NewRow();
                        rw1["chi_tieu"] = rv["noi_dung"];
                        dtDochuyen.Rows.Add(rw1);
                    }
                }
                xmlDochuyen.Tables.Add(dtDochuyen);
            }
            return xmlDochuyen;
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The form's native window handle is passed to the PDF export.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf("", handle);
        }

    }
}
