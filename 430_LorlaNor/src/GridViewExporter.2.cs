/*
 * Writes the records of an Infragistics XamDataGrid into an Infragistics Excel workbook, and
 * separately renders a DevExpress chart into a workbook as a picture. Each Export overload resets
 * the shared row cursor and outline state, creates a workbook with one worksheet, and hands the
 * grid's top-level records to ExportXamDataGridRecords, which walks group-by and child collections
 * recursively. That walk calls the header, row and summary writers, which all read and advance the
 * same excelWorksheetCounter. Rows therefore land in the order the walk visits them, shifted right
 * by one column and one outline level per ancestor. The file-name overload also rebinds the grid
 * to a copied view and lifts sorting while it exports, restoring both afterwards or on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Infragistics.Excel;
using Infragistics.Windows.DataPresenter;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Data;
using JalroTra;
using SmErrorLib;
using SysLib;

namespace LorlaNor
{
    /// <summary>
    /// Every export method reads and writes these instance fields, so one instance builds one
    /// workbook at a time.
    /// </summary>
    public class GridViewExporter
    {
        /// <summary>
        /// Workbook and worksheet created by the latest Export call; all row writers below write
        /// only into excelWorksheet.
        /// </summary>
        public Workbook excelWorkbook;
        public Worksheet excelWorksheet;
        /// <summary>
        /// Zero-based index of the worksheet row the next writer starts from. Header and data rows
        /// advance it after writing, summary rows leave it on their own row, and CheckEmptyRow
        /// decides whether that row can be reused.
        /// </summary>
        public int excelWorksheetCounter;
        /// <summary>
        /// Visible fields of the grid's first field layout; in the non-show-all path, sheet column
        /// i plus the record's level holds lstFieldVisible[i].
        /// </summary>
        private List<Field> lstFieldVisible;
        /// <summary>
        /// Data-row height read from options by the file-name overload and multiplied by 21 when
        /// applied; -1 leaves heights untouched. The stream overloads don't set it, so it keeps the
        /// value from an earlier export or -1.
        /// </summary>
        private int M_HEIGHT_ROW_EX = -1;
        /// <summary>
        /// Header-row counterpart of M_HEIGHT_ROW_EX, applied only by MakeWorkSheetHeaderRow.
        /// </summary>
        private int M_HEIGHT_HEAD_EX = -1;
        /// <summary>
        /// Deepest outline level any summary row has used so far in the current export; it is
        /// raised only in MakeWorkSheetSummaryRow and reset at the start of each Export overload.
        /// </summary>
        private int levelGroup = -1;

        /// <summary>
        /// Exports XamDataGrid to an Excel file.
        /// </summary>
        /// <param name="xamDataGrid">
        /// XamDataGrid control to be exported
        /// </param>
        /// <param name="FileName">
        /// Output filename
		/// </param>
        public void Export(XamDataGrid xamDataGrid, string FileName, bool isShowAll, SysObject sysObject)
        {
            // Declared outside the try so the catch block can put back the original view and any
            // removed sort.
            DataView dataView = null;
            FieldSortDescription[] arrSort = null;
            try
            {
                // Both options go through Convert.ToInt32, so a non-numeric option value throws
                // and ends in the catch block.
                M_HEIGHT_ROW_EX = Convert.ToInt32(sysObject.GetOption("M_HEIGHT_ROW_EX"));
                M_HEIGHT_HEAD_EX = Convert.ToInt32(sysObject.GetOption("M_HEIGHT_HEAD_EX"));
                lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                this.excelWorksheetCounter = 0;
                levelGroup = -1;
                // Only a name ending in lower-case .xlsx gets the Excel 2007 format; any other
                // name, including .XLSX, gets the default workbook format.
                if (FileName.EndsWith(".xlsx"))
                {
                    this.excelWorkbook = new Workbook(WorkbookFormat.Excel2007);
                }
                else
                {
                    this.excelWorkbook = new Workbook();
                }
                this.excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");

                var fdrs = xamDataGrid.RecordManager.GetFilteredInDataRecords();
                var ra = fdrs.ToArray();

                // The export works on a copy of the bound view so the hyperlink rewrite below
                // leaves the grid's own data alone. DataSource must be a DataView; otherwise
                // ToTable is called on null, throws, and the catch shows the error message.
                DataTable dtTemplateOutPut = (xamDataGrid.DataSource as System.Data.DataView).ToTable();
                dataView = xamDataGrid.DataSource as System.Data.DataView;
                if (dtTemplateOutPut.Columns.Contains("type_link") && dtTemplateOutPut.Columns.Contains("link_tra_cuu"))
                {
                    for (int i = 0; i < dtTemplateOutPut.Rows.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(dtTemplateOutPut.Rows[i]["link_tra_cuu"].ToString().Trim()))
                        {
                            // The display text becomes a HYPERLINK formula string, e.g. link L and
                            // text T give =HYPERLINK("L";"T"); MakeWorkSheetRow later applies it
                            // as a formula. Rows with an empty link keep their plain text.
                            string _link = string.Format("=HYPERLINK(\"{0}\";\"{1}\")", dtTemplateOutPut.Rows[i]["link_tra_cuu"].ToString().Trim(), dtTemplateOutPut.Rows[i]["type_link"].ToString().Trim());
                            dtTemplateOutPut.Rows[i]["type_link"] = _link;
                        }
                    }
                    dtTemplateOutPut.AcceptChanges();
                }
                // Rebinding makes the grid's records read from the copy, so the walk sees the
                // rewritten type_link values; the original view is rebound at the end.
                xamDataGrid.DataSource = dtTemplateOutPut.DefaultView;
                dtTemplateOutPut.AcceptChanges();
                arrSort = null;
                // In show-all mode the sort descriptions are copied out and cleared, so rows are
                // written in data-source order; they are added back after the walk.
                if (isShowAll)
                {
                    arrSort = new FieldSortDescription[xamDataGrid.FieldLayouts[0].SortedFields.Count];
                    xamDataGrid.FieldLayouts[0].SortedFields.CopyTo(arrSort, 0);
                    xamDataGrid.FieldLayouts[0].SortedFields.Clear();
                }
                // With no records the walk never meets a record with Index 0, so the header is
                // written here from the visible fields. Widths are the resolved cell width floored
                // and multiplied by 30, e.g. 120.7 becomes 3600.
                if (xamDataGrid.Records.Count == 0)
                {
                    WorksheetRow excelHeaderRow = this.excelWorksheet.Rows[excelWorksheetCounter];
                    for (int i = 0; i < lstFieldVisible.Count; i++)
                    {
                        if (!lstFieldVisible[i].IsExpandableResolved)
                        {
                            excelHeaderRow = FormatHeaderCells(excelHeaderRow, 0, i);
                            excelHeaderRow.Cells[i].Value = lstFieldVisible[i].Label.ToString();
                            if (lstFieldVisible[i].FixedLocation == FixedFieldLocation.FixedToNearEdge)
                            {
                                excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenColumns = i + 1;
                            }
                            excelHeaderRow.Worksheet.Columns[i].Width = System.Convert.ToInt32(System.Math.Floor(lstFieldVisible[i].CellWidthResolved)) * 30;
                        }
                    }
                }
                // Starts the recursive walk at the top-level collection; the cursor is at row 0,
                // or at row 1 if the header was written just above.
                ExportXamDataGridRecords(xamDataGrid.Records, isShowAll);
                if (isShowAll)
                {
                    foreach (FieldSortDescription itemSort in arrSort)
                    {
                        xamDataGrid.FieldLayouts[0].SortedFields.Add(itemSort);
                    }
                    arrSort = null;
                }
                // Process.Start on the saved path opens it with the application the shell
                // associates with its extension.
                excelWorkbook.Save(FileName);
                if (File.Exists(FileName))
                {
                    Process.Start(FileName);
                }
                // Resets the cursor and gives the grid back its original view, dropping the copied
                // table.
                this.excelWorksheetCounter = 0;
                xamDataGrid.DataSource = dataView;
            }
            catch (Exception)
            {
                // Any failure in the steps above ends here; a removed sort is added back and the
                // original view is rebound before the message is shown.
                if (arrSort != null)
                {
                    foreach (FieldSortDescription itemSort in arrSort)
                    {
                        xamDataGrid.FieldLayouts[0].SortedFields.Add(itemSort);
                    }
                }
                if (dataView != null)
                {
                    xamDataGrid.DataSource = dataView;
                }
                ExMessageBox.Show(-6001, sysObject, "Không thể lưu tập tin!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Exports XamDataGrid to an Excel file.
        /// </summary>
        /// <param name="xamDataGrid">
        /// XamDataGrid control to be exported
        /// </param>
        /// <param name="FileStreamLocation">
        /// Output FileStream location
        /// </param>
        public void Export(XamDataGrid xamDataGrid, Stream FileStreamLocation)
        {
            // Unlike the file-name overload, this one uses the default workbook format, keeps the
            // grid's binding and sorting, writes no header for an empty grid, and reports errors
            // through ErrorLog rather than a message box.
            try
            {
                lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                this.excelWorksheetCounter = 0;
                levelGroup = -1;
                this.excelWorkbook = new Workbook();
                this.excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");
                ExportXamDataGridRecords(xamDataGrid.Records, false);
                excelWorkbook.Save(FileStreamLocation);
                this.excelWorksheetCounter = 0;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Exports XamDataGrid to an Excel file.
        /// </summary>
        /// <param name="xamDataGrid">
        /// XamDataGrid control to be exported
        /// </param>
        /// <param name="FileStreamLocation">
        /// Output FileStream location
        /// </param>
        /// <param name="FileName">
        /// Output FileName
        /// </param>
        public void Export(XamDataGrid xamDataGrid, Stream FileStreamLocation, string FileName)
        {
            // Same as the stream overload, except that FileName only chooses the workbook format;
            // the data itself goes to the stream.
            try
            {
                lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                this.excelWorksheetCounter = 0;
                levelGroup = -1;
                if (FileName.EndsWith(".xlsx"))
                {
                    this.excelWorkbook = new Workbook(WorkbookFormat.Excel2007);
                }
                else
                {
                    this.excelWorkbook = new Workbook();
                }
                this.excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");
                ExportXamDataGridRecords(xamDataGrid.Records, false);
                excelWorkbook.Save(FileStreamLocation);
                this.excelWorksheetCounter = 0;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Exports Chart to an Image file.
        /// </summary>
        /// <param name="chart">
        /// Chart control to be exported
        /// </param>
        /// <param name="filename"> 
        /// Output filename
        /// </param>
        public void ExportImage(DevExpress.Wpf.Charts.ChartControl chart, string filename)
        {

            // The chart is painted through a VisualBrush into a DrawingVisual sized from
            // ActualWidth and ActualHeight, so the image matches the chart's rendered size at call
            // time.
            VisualBrush brush = new VisualBrush(chart);
            DrawingVisual visual = new DrawingVisual();

            DrawingContext dc = visual.RenderOpen();
            dc.DrawRectangle(brush, null, new Rect(0, 0, chart.ActualWidth, chart.ActualHeight));
            dc.Close();

            // At 96 DPI one device-independent unit is one pixel, so the bitmap is ActualWidth by
            // ActualHeight pixels, truncated to whole numbers.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                (int)chart.ActualWidth, (int)chart.ActualHeight,
                                  96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // The encoder writes PNG data; the temp file name is fixed, so each call overwrites
            // the file from the previous call.
            string tempPath = System.IO.Path.GetTempPath() + "image1.bmp";
            using (Stream stm = File.Create(tempPath))
            {
                encoder.Save(stm);
            }

            Workbook workbook = new Workbook();
            Worksheet worksheet = workbook.Worksheets.Add("Sheet1");

            // FromFile keeps the temp file open until the image is disposed, which happens after
            // the workbook is saved.
            System.Drawing.Image image = System.Drawing.Image.FromFile(tempPath);
            // add the image to the document an anchor it to the first cell 
            WorksheetImage wimg = new WorksheetImage(image);

            wimg.TopLeftCornerCell = worksheet.Rows[0].Cells[0];
            // The picture spans a cell range derived from its pixels at 65 per column and 18 per
            // row with integer division; e.g. a 650 by 360 image runs from the first cell to row
            // 20, column 10.
            int cellWidth = image.Width / 65;
            int cellHeight = image.Height / 18;

            wimg.BottomRightCornerCell = worksheet.Rows[cellHeight].Cells[cellWidth];

            var group = new WorksheetShapeGroup();
            group.Shapes.Add(wimg);

            worksheet.Shapes.Add(group);


            workbook.Save(filename);
            image.Dispose();
            if (File.Exists(filename))
            {
                Process.Start(filename);
            }
        }

        /// <summary>
        /// Recursive exporting of XamDataGrid records.
        /// </summary>
        private void ExportXamDataGridRecords(RecordCollectionBase records, bool isShowAll)
        {
            // Type equality rather than an is-check: only a collection whose runtime type is
            // exactly GroupByRecordCollection takes the group branch.
            if (records.GetType() == typeof(GroupByRecordCollection))
            {
                foreach (GroupByRecord grouprecord in records)
                {
                    if (grouprecord.HasChildren)
                    {
                        // Groups whose description reports zero items are skipped together with
                        // their children. The group row is written before recursing so it sits
                        // above its members.
                        if (!grouprecord.Description.Contains("(0 items)"))
                        {
                            this.MakeWorkSheetRow(grouprecord, isShowAll);
                            ExportXamDataGridRecords(grouprecord.ChildRecords, isShowAll);
                        }
                    }
                }
            }
            else
            {
                foreach (Record record in records)
                {
                    var dataRecord = record as DataRecord;
                    // Each collection's first record triggers a header row at that record's level,
                    // so every nested child band gets its own header. The check comes before the
                    // filter test, so the header appears even when that first record is filtered
                    // out.
                    if (dataRecord != null && record.Index == 0)
                    {
                        this.MakeWorkSheetHeaderRow(record, isShowAll);
                    }
                    // Filtered-out data records are dropped unless show-all mode is on; records
                    // that aren't data records are never skipped here.
                    if (dataRecord != null && !isShowAll && dataRecord.IsFilteredOut == true)
                    {
                        continue;
                    }
                    this.MakeWorkSheetRow(record, isShowAll);
                    if (record.HasChildren)
                    {
                        if (dataRecord != null)
                        {
                            // A data record's children are expandable-field records, and only the
                            // last one's child records are exported, so a record with several
                            // child bands exports only its final band.
                            ExportXamDataGridRecords(dataRecord.ChildRecords[dataRecord.ChildRecords.Count - 1].ChildRecords, isShowAll);
                        }
                        else
                        {
                            var groupByRecord = record as GroupByRecord;
                            ExportXamDataGridRecords(groupByRecord.ChildRecords, isShowAll);
                        }
                    }
                }
            }
            // Every collection, at every depth and even when empty, ends with a summary pass
            // written after its records.
            this.MakeWorkSheetSummaryRow(records, isShowAll);
        }

        /// <summary>
        /// True when cells 0 to lstFieldVisible.Count - 1 of the row are all null; cells beyond
        /// that range, such as ones pushed right by a level offset, aren't checked.
        /// </summary>
        private bool CheckEmptyRow(WorksheetRow excelWorkSheetRow)
        {
            for (int i = 0; i < lstFieldVisible.Count; i++)
            {
                if (excelWorkSheetRow.Cells[i].Value != null)
                    return false;
            }
            return true;
        }

        private WorksheetRow MakeWorkSheetSummaryRow(RecordCollectionBase records, bool isShowAll)
        {
            // The level comes from the collection's last record, or 0 for an empty one. A group-by
            // collection adds one below, so its summaries line up with its members' data columns
            // rather than with the group rows.
            int hierarchichalLevel = 0;
            if (records.Count > 0)
            {
                hierarchichalLevel = GetHierarchichalLevel(records[records.Count - 1]);
            }
            WorksheetRow excelWorkSheetRow = this.excelWorksheet.Rows[this.excelWorksheetCounter];
            if (M_HEIGHT_ROW_EX != -1)
            {
                excelWorkSheetRow.Height = System.Convert.ToInt32(M_HEIGHT_ROW_EX * 21);
            }
            if (records.GetType() == typeof(GroupByRecordCollection))
                ++hierarchichalLevel;
            //Hạn chế tạo mới dòng
            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                // The summary row is not advanced past after writing, so a row left empty because
                // no summary matched is reused by the next writer.
                this.excelWorksheetCounter++;
                excelWorkSheetRow = this.excelWorksheet.Rows[this.excelWorksheetCounter];
            }
            // The row is hidden when the summarised collection's parent is collapsed, matching the
            // rows it follows.
            if (records.SummaryResults.Records.ParentRecord != null)
                excelWorkSheetRow.Hidden = !records.SummaryResults.Records.ParentRecord.IsExpanded;
            excelWorkSheetRow.OutlineLevel = hierarchichalLevel;
            // levelGroup only grows during an export. A shallower summary keeps its own
            // OutlineLevel, set above, but its cells are shifted by the deepest level seen so far.
            // E.g. after a level-2 summary, a level-0 summary writes field 3 into column 5.
            if (levelGroup < hierarchichalLevel)
            {
                levelGroup = hierarchichalLevel;
            }
            else if (levelGroup > hierarchichalLevel)
            {
                hierarchichalLevel = levelGroup;
            }

            // iB remembers the first summary row, so summaries for different fields share it,
            // while a second summary on the same field moves to a new row.
            int iB = this.excelWorksheetCounter;
            for (int j = 0; j < records.SummaryResults.Count; j++)
            {
                if (records.SummaryResults[j].SourceField != null)
                {
                    if (!isShowAll)
                    {
                        for (int i = 0; i < lstFieldVisible.Count; i++)
                        {
                            if (!lstFieldVisible[i].IsExpandableResolved && lstFieldVisible[i].Name.Equals(records.SummaryResults[j].SourceField.Name))
                            {
                                // If this field's cell is taken on the current row, a new row is
                                // started. If it is free both here and on the first summary row,
                                // writing returns to that first row. E.g. Sum and Count on field A
                                // fill rows iB and iB+1, and a Sum on field B then goes back to
                                // row iB.
                                if (excelWorkSheetRow.Cells[i + hierarchichalLevel].Value != null)
                                {
                                    this.excelWorksheetCounter++;
                                    excelWorkSheetRow = this.excelWorksheet.Rows[this.excelWorksheetCounter];
                                }
                                else
                                {
                                    if (excelWorksheet.Rows[iB].Cells[i + hierarchichalLevel].Value == null)
                                    {
                                        this.excelWorksheetCounter = iB;
                                        excelWorkSheetRow = this.excelWorksheet.Rows[this.excelWorksheetCounter];
                                    }
                                }
                                excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, hierarchichalLevel, i);
                                // The raw value is used only when it is non-null and the format
                                // string is wrapped in braces; otherwise the formatted display
                                // text is used. Either is then turned into a decimal where
                                // possible so Excel stores a number, and a value that won't
                                // convert is kept as it was.
                                object totalValue = records.SummaryResults[j].Value != null && records.SummaryResults[j].SummaryDefinition.StringFormat.StartsWith("{") && records.SummaryResults[j].SummaryDefinition.StringFormat.EndsWith("}") ? records.SummaryResults[j].Value : records.SummaryResults[j].DisplayText;
                                try
                                {
                                    totalValue = Convert.ToDecimal(totalValue);
                                }
                                catch { }
                                excelWorkSheetRow.Cells[i + hierarchichalLevel].Value = totalValue;
                                // The field Tag selects alignment: HL, HC and HR mean left, centre
                                // and right. Any other tag on a XamNumericEditor field is read as
                                // a format item, and the text after '{0:' up to the last character
                                // becomes the Excel format, e.g. '{0:#,##0}' gives '#,##0'.
                                if (lstFieldVisible[i].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[i].Tag.ToString()))
                                {
                                    string strTag = lstFieldVisible[i].Tag.ToString();
                                    if (strTag.Equals("HL"))
                                    {
                                        excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                    }
                                    else if (strTag.Equals("HC"))
                                    {
                                        excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                    }
                                    else if (strTag.Equals("HR"))
                                    {
                                        excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                    }
                                    else if (lstFieldVisible[i].Settings.EditorStyle != null
                                        && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                    {
                                        excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.FormatString =
                                            strTag.Substring(strTag.IndexOf("{0:") + 3, strTag.Length - strTag.IndexOf("{0:") - 3 - 1);
                                    }
                                }
                                // Only the first matching visible field receives this summary.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // In show-all mode, columns follow the bound DataView table's order, the
                        // same order MakeWorkSheetRow writes every table column in. The column
                        // index therefore comes from the table, not from the visible fields.
                        DataView dv = records.DataPresenter.DataSource as System.Data.DataView;
                        for (int i = 0; i < dv.Table.Columns.Count; ++i)
                        {
                            if (dv.Table.Columns[i].ColumnName.Equals(records.SummaryResults[j].SourceField.Name))
                            {
                                excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, hierarchichalLevel, i);
                                IEnumerable<Field> fields = lstFieldVisible.Where(p => p.Name == dv.Table.Columns[i].ColumnName);
                                // Formatting and content apply only when exactly one visible field
                                // has this column name; otherwise the cell is only bolded and
                                // stays empty.
                                if (fields.Count() == 1)
                                {
                                    Field objField = fields.First();
                                    if (objField.Tag != null && !string.IsNullOrEmpty(objField.Tag.ToString()))
                                    {
                                        string strTag = objField.Tag.ToString();
                                        if (strTag.Equals("HL"))
                                        {
                                            excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                        }
                                        else if (strTag.Equals("HC"))
                                        {
                                            excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                        }
                                        else if (strTag.Equals("HR"))
                                        {
                                            excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                        }
                                        else if (objField.Settings.EditorStyle != null
                                            && objField.Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                        {
                                            excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.FormatString =
                                                strTag.Substring(strTag.IndexOf("{0:") + 3, strTag.Length - strTag.IndexOf("{0:") - 3 - 1);

                                            // The column letters are taken from between the first
                                            // and last '$' of the cell's text form, and a SUM from
                                            // row 1 to Index is applied. Index is zero-based, so
                                            // for text such as $C$12 at index 11 the formula is
                                            // =SUM(C1:C11), covering the Excel rows above the
                                            // summary.
                                            string strFormula = excelWorkSheetRow.Cells[i + hierarchichalLevel].ToString();
                                            string strCellAddress = strFormula.Substring(strFormula.IndexOf('$') + 1, strFormula.LastIndexOf('$') - (strFormula.IndexOf('$') + 1));
                                            excelWorkSheetRow.Cells[i + hierarchichalLevel].ApplyFormula("=SUM(" + strCellAddress + "1:" + strCellAddress + excelWorkSheetRow.Index + ")");
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            return excelWorkSheetRow;
        }

        private WorksheetRow MakeWorkSheetHeaderRow(Record record, bool isShowAll)
        {
            // Writes on the cursor row without the emptiness check, then advances the cursor.
            // Every header call sets FrozenRows to 1 plus its level, so the last header written
            // decides the frozen rows.
            int hierarchichalLevel = GetHierarchichalLevel(record);
            WorksheetRow excelHeaderRow = this.excelWorksheet.Rows[this.excelWorksheetCounter];
            excelWorksheet.DisplayOptions.PanesAreFrozen = true;
            excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenRows = 1 + hierarchichalLevel;
            excelHeaderRow.OutlineLevel = hierarchichalLevel;
            if (M_HEIGHT_HEAD_EX != -1)
            {
                excelHeaderRow.Height = System.Convert.ToInt32(M_HEIGHT_HEAD_EX * 21);
            }

            // Top-level headers are always shown; nested ones follow the expansion of their parent
            // group or parent data record.
            if (hierarchichalLevel == 0)
            {
                excelHeaderRow.Hidden = false;
            }
            else if (record.ParentRecord.GetType() == typeof(GroupByRecord))
            {
                excelHeaderRow.Hidden = !record.ParentRecord.IsExpanded;
            }
            else
            {
                excelHeaderRow.Hidden = !record.ParentDataRecord.IsExpanded;
            }
            if (!isShowAll)
            {
                // Labels come from the record's own field layout, so a child band shows its own
                // column names. Expandable fields are skipped but keep their index, leaving a
                // blank, unshaded cell.
                var fields = record.FieldLayout.Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                for (int i = 0; i < fields.Count; i++)
                {
                    if (!fields[i].IsExpandableResolved)
                    {
                        excelHeaderRow = FormatHeaderCells(excelHeaderRow, hierarchichalLevel, i);
                        excelHeaderRow.Cells[i + hierarchichalLevel].Value = fields[i].Label.ToString();
                        if (fields[i].FixedLocation == FixedFieldLocation.FixedToNearEdge)
                        {
                            // A field fixed to the near edge freezes every column up to and
                            // including it, counting the level offset; a later fixed field
                            // overrides an earlier one.
                            excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenColumns = i + hierarchichalLevel + 1;
                        }
                        excelHeaderRow.Worksheet.Columns[i + hierarchichalLevel].Width = System.Convert.ToInt32(System.Math.Floor(fields[i].CellWidthResolved)) * 30;
                    }
                }
            }
            else
            {
                // In show-all mode the header is the underlying table's column names, in the order
                // MakeWorkSheetRow writes the values.
                var dataRecord = record as DataRecord;
                var dr = dataRecord.DataItem as DataRowView;
                for (int i = 0; i < dr.DataView.Table.Columns.Count; ++i)
                {
                    excelHeaderRow = FormatHeaderCells(excelHeaderRow, hierarchichalLevel, i);
                    excelHeaderRow.Cells[i + hierarchichalLevel].Value = dr.DataView.Table.Columns[i].ColumnName.ToString();
                }
            }
            this.excelWorksheetCounter++;
            return excelHeaderRow;
        }

        /// <summary>
        /// Applies a light-gray solid fill to column i shifted by level; the same row is returned
        /// so callers can reassign it.
        /// </summary>
        private WorksheetRow FormatHeaderCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = System.Drawing.Color.LightGray;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Only bolds the cell; the caller writes the value afterwards.
        /// </summary>
        private WorksheetRow FormatSummaryCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
            return excelWorkSheetRow;
        }

        private WorksheetRow MakeWorkSheetRow(Record record, bool isShowAll)
        {
            // Moves past the cursor row only if it already holds data in the checked range, so a
            // blank row left by a summary that matched no field is reused.
            int hierarchichalLevel = GetHierarchichalLevel(record);
            DataRecord dataRecord;
            GroupByRecord groupByRecord;
            dataRecord = record as DataRecord;
            groupByRecord = record as GroupByRecord;

            WorksheetRow excelWorkSheetRow = this.excelWorksheet.Rows[this.excelWorksheetCounter];
            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                this.excelWorksheetCounter++;
                excelWorkSheetRow = this.excelWorksheet.Rows[this.excelWorksheetCounter];
            }
            if (M_HEIGHT_ROW_EX != -1)
            {
                excelWorkSheetRow.Height = System.Convert.ToInt32(M_HEIGHT_ROW_EX * 21);
            }
            // Nested rows are hidden when their parent group or data record is collapsed, so
            // Excel's outline mirrors the grid's expansion; top-level rows keep outline level 0.
            if (record != null && hierarchichalLevel > 0)
            {
                if (record.ParentRecord.GetType() == typeof(GroupByRecord))
                {
                    excelWorkSheetRow.Hidden = !record.ParentRecord.IsExpanded;
                }
                else
                {
                    excelWorkSheetRow.Hidden = !record.ParentDataRecord.IsExpanded;
                }
                excelWorkSheetRow.OutlineLevel = hierarchichalLevel;
            }
            // Only records whose type is exactly DataRecord are written as data; anything else is
            // treated as a group row below.
            if (record.GetType() == typeof(DataRecord) && dataRecord != null)
            {

                if (!isShowAll)
                {
                    for (int i = 0; i < lstFieldVisible.Count; i++)
                    {
                        // Values are looked up through the field's Index in the first layout,
                        // while the sheet column is i plus the level; e.g. the third visible field
                        // of a level-1 record goes to column 3.
                        if (!dataRecord.Cells[lstFieldVisible[i].Index].Field.IsExpandableResolved)
                        {
                            if (dataRecord.Cells[lstFieldVisible[i].Index].Field.DataType.Equals(typeof(string)))
                            {
                                // For a field whose text contains type_link, the value is applied
                                // as a formula, which turns the HYPERLINK strings built by the
                                // file-name Export into links. An empty value leaves the cell
                                // blank.
                                if (lstFieldVisible[i].ToString().Contains("type_link"))
                                {
                                    string strLink = dataRecord.Cells[lstFieldVisible[i].Index].Value.ToString().Trim();
                                    if (!string.IsNullOrEmpty(strLink))
                                        excelWorkSheetRow.Cells[i + hierarchichalLevel].ApplyFormula(strLink);
                                }
                                else
                                    excelWorkSheetRow.Cells[i + hierarchichalLevel].Value = dataRecord.Cells[lstFieldVisible[i].Index].Value.ToString().Trim();
                            }
                            else
                            {
                                excelWorkSheetRow.Cells[i + hierarchichalLevel].Value = dataRecord.Cells[lstFieldVisible[i].Index].Value;
                            }

                            // A DateTextBox editor takes precedence over the Tag: the cell uses
                            // the current thread culture's short date pattern, and the Tag is not
                            // read.
                            if (lstFieldVisible[i].Settings.EditorStyle != null
                                            && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("DateTextBox"))
                            {
                                excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.FormatString = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                            }
                            else if (lstFieldVisible[i].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[i].Tag.ToString()))
                            {
                                string strTag = lstFieldVisible[i].Tag.ToString();
                                if (strTag.Equals("HL"))
                                {
                                    excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                }
                                else if (strTag.Equals("HC"))
                                {
                                    excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                }
                                else if (strTag.Equals("HR"))
                                {
                                    excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                }
                                else if (lstFieldVisible[i].Settings.EditorStyle != null
                                    && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                {
                                    excelWorkSheetRow.Cells[i + hierarchichalLevel].CellFormat.FormatString =
                                        strTag.Substring(strTag.IndexOf("{0:") + 3, strTag.Length - strTag.IndexOf("{0:") - 3 - 1);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Show-all mode writes every column of the record's table, hidden ones
                    // included, in table order.
                    var dr = dataRecord.DataItem as DataRowView;
                    for (int i = 0; i < dr.DataView.Table.Columns.Count; ++i)
                    {
                        excelWorkSheetRow.Cells[i + hierarchichalLevel].Value = dr[dr.DataView.Table.Columns[i].ColumnName];
                    }
                }
            }
            else
            {
                // Group rows put the description in the first column of their level and shade as
                // many columns as the first child's layout has fields, hidden ones included.
                excelWorkSheetRow.Cells[hierarchichalLevel].Value = groupByRecord.Description;
                for (int i = 0; i < groupByRecord.ChildRecords[0].FieldLayout.Fields.Count; i++)
                {
                    this.FormatGroupByRecordCells(excelWorkSheetRow, hierarchichalLevel, i);
                }
            }
            // The cursor always moves past the row just written, so the next writer starts on a
            // fresh row.
            this.excelWorksheetCounter++;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Group rows get a light-blue fill, a thin black bottom border and a light-blue left
        /// border colour on each shaded cell.
        /// </summary>
        private WorksheetRow FormatGroupByRecordCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.BottomBorderColor = System.Drawing.Color.Black;
            excelWorkSheetRow.Cells[i + level].CellFormat.LeftBorderColor = System.Drawing.Color.LightBlue;
            excelWorkSheetRow.Cells[i + level].CellFormat.BottomBorderStyle = CellBorderLineStyle.Thin;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = System.Drawing.Color.LightBlue;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Counts ancestors, stepping through ParentRecord when it is a group row and otherwise
        /// jumping to ParentDataRecord, which skips the expandable-field record between a child and
        /// its owner. E.g. a top-level record gives 0, a data record inside a group gives 1, and a
        /// child-band record under that data record gives 2.
        /// </summary>
        private int GetHierarchichalLevel(Record record)
        {
            int hLevel = 0;
            while (record.ParentDataRecord != null || record.ParentRecord != null)
            {
                if (record.ParentRecord.GetType() == typeof(GroupByRecord))
                {
                    hLevel++;
                    record = record.ParentRecord;
                }
                else
                {
                    hLevel++;
                    record = record.ParentDataRecord;
                }
            }
            return hLevel;
        }
    }
}
