/*
 * Writes the records of a XamDataGrid into one Excel worksheet, showing grid nesting both as a
 * one-column indent per level and as Excel outline levels, with rows hidden where the grid has
 * them collapsed. An Export overload resets the shared state, then ExportXamDataGridRecords walks
 * the record tree depth first. The walk writes a header row before the first data record of each
 * collection, one row per group or data record, and a summary row after each collection. The
 * instance fields carry the workbook, sheet, next row index and visible fields between these
 * calls, so one instance cannot run two exports at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Data.SqlClient;
using System.IO;

using Infragistics.Documents.Excel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using SmErrorLib;
using System.Data.Common;

namespace DalnoLio
{
    public class GridViewExporterControl
    {
        public Workbook excelWorkbook;
        public Worksheet excelWorksheet;
        /// <summary>
        /// Index of the row that the next writer uses. Header and record rows move it past
        /// themselves, while summary rows leave it on themselves; writers that check for emptiness
        /// step forward when the row is already filled.
        /// </summary>
        public int excelWorksheetCounter = 0;
        /// <summary>
        /// Visible fields of the grid's first field layout, in layout order; data cells and summary
        /// cells are placed by their position in this list, in nested bands as well.
        /// </summary>
        List<Field> lstFieldVisible;
        /// <summary>
        /// Deepest summary outline level seen so far. Each Export overload resets it.
        /// </summary>
        int levelGroup = -1;

        public GridViewExporterControl()
        {
        }

        /// <summary>
        /// Requires the grid's DataSource to be a DataView; otherwise ToTable fails, and the
        /// exception is logged with nothing saved. A name ending in .xlsx selects the Excel 2007
        /// format, and any other name uses the parameterless Workbook default. When isShowAll is
        /// set, every DataTable column is written instead of only the visible fields.
        /// </summary>
        public void Export(XamDataGrid xamDataGrid, string FileName, bool isShowAll)
        {
            System.Data.DataView dw = null;
            try
            {
                lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                excelWorksheetCounter = 0;
                levelGroup = -1;
                if (FileName.EndsWith(".xlsx"))
                    excelWorkbook = new Workbook(Infragistics.Documents.Excel.WorkbookFormat.Excel2007);
                else
                    excelWorkbook = new Workbook();
                excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");
                IEnumerable<DataRecord> xamDataGridRecords = xamDataGrid.RecordManager.GetFilteredInDataRecords();
                DataRecord[] records = xamDataGridRecords.ToArray();
                // While exporting, the grid is bound to a copied table whose row changes are
                // accepted. The original view dw is put back after saving or, once it has been
                // captured, in the catch block.
                DataTable dt = (xamDataGrid.DataSource as System.Data.DataView).ToTable();
                dw = xamDataGrid.DataSource as System.Data.DataView;
                xamDataGrid.DataSource = dt.DefaultView;
                dt.AcceptChanges();
                ExportXamDataGridRecords(xamDataGrid.Records, isShowAll);
                excelWorkbook.Save(FileName);
                // Only a file that exists after saving is passed to Process.Start, which asks the
                // shell to open it.
                if (File.Exists(FileName))
                    Process.Start(FileName);
                excelWorksheetCounter = 0;
                xamDataGrid.DataSource = dw;
            }
            catch (Exception ex)
            {
                if (dw != null) xamDataGrid.DataSource = dw;
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// The stream variant leaves the grid's data source alone, always writes visible fields
        /// only, uses the default workbook format and opens nothing afterward.
        /// </summary>
        public void Export(XamDataGrid xamDataGrid, Stream FileStreamLocation)
        {
            try
            {
                lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                excelWorksheetCounter = 0;
                levelGroup = -1;
                excelWorkbook = new Workbook();
                excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");
                ExportXamDataGridRecords(xamDataGrid.Records, false);
                excelWorkbook.Save(FileStreamLocation);
                excelWorksheetCounter = 0;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// In a group-by collection, only groups that have children and whose description lacks "(0
        /// items)" are written, each followed by its children. In other collections each record
        /// gets a row, preceded by a header row when it is a data record at index 0, so every
        /// nested band starts with its own header. The collection's summary row comes last, after
        /// all nested rows.
        /// </summary>
        void ExportXamDataGridRecords(RecordCollectionBase records, bool isShowAll)
        {
            if (records.GetType() == typeof(GroupByRecordCollection))
            {
                foreach (GroupByRecord record in records)
                {
                    if (record.HasChildren && !record.Description.Contains("(0 items)"))
                    {
                        MakeWorkSheetRow(record, isShowAll);
                        ExportXamDataGridRecords(record.ChildRecords, isShowAll);
                    }
                }
            }
            else
            {
                foreach (Record record in records)
                {
                    DataRecord dtRecord = record as DataRecord;
                    if (dtRecord != null && record.Index == 0)
                    {
                        MakeWorkSheetHeaderRow(record, isShowAll);
                    }
                    MakeWorkSheetRow(record, isShowAll);
                    if (record.HasChildren)
                    {
                        if (dtRecord != null)
                        {
                            // A data record's children are expandable field records; the walk goes
                            // only into the last one's child records, so only that child band is
                            // exported.
                            ExportXamDataGridRecords(dtRecord.ChildRecords[(dtRecord.ChildRecords.Count) - 1].ChildRecords, isShowAll);
                        }
                        else
                        {
                            GroupByRecord groupRecord = record as GroupByRecord;
                            ExportXamDataGridRecords(groupRecord.ChildRecords, isShowAll);
                        }
                    }
                }
            }
            MakeWorkSheetSummaryRow(records);
        }

        /// <summary>
        /// Checks every cell of the row, including values shifted right by level.
        /// </summary>
        bool CheckEmptyRow(WorksheetRow excelWorkSheetRow)
        {
            // A row that has only formats or row settings and no values still counts as empty and
            // is reused by the next writer.
            foreach (WorksheetCell cell in excelWorkSheetRow.Cells)
            {
                if (cell.Value != null)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Writes on the current row, or on the next one if the current row is filled, and leaves
        /// excelWorksheetCounter pointing at this row. The level is that of the collection's last
        /// record, plus one for group-by collections so the totals sit one step deeper than the
        /// group rows. The row is hidden when the parent of the summary records is collapsed.
        /// </summary>
        private WorksheetRow MakeWorkSheetSummaryRow(RecordCollectionBase records)
        {
            int level = GetHierarchichalLevel(records[records.Count - 1]);
            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            if (records.GetType() == typeof(GroupByRecordCollection)) level++;
            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                excelWorksheetCounter++;
                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            }
            if (records.SummaryResults.Records.ParentRecord != null)
                excelWorkSheetRow.Hidden = !records.SummaryResults.Records.ParentRecord.IsExpanded;
            excelWorkSheetRow.OutlineLevel = level;
            // Group-by totals shift to the deepest level seen so far, while OutlineLevel keeps the
            // collection's own level. For example, with a deepest level of 2, a level-1 group total
            // is written at iVisible + 2.
            if (levelGroup < level) levelGroup = level;
            else if (levelGroup > level && records.GetType() == typeof(GroupByRecordCollection)) level = levelGroup;
            for (int index = 0; index < records.SummaryResults.Count; index++)
            {
                if (records.SummaryResults[index].SourceField != null)
                {
                    // Each summary is matched by name to the first non-expandable visible field
                    // and written in bold at that field's position plus level; Value is used when
                    // present, otherwise DisplayText.
                    for (int iVisible = 0; iVisible < lstFieldVisible.Count; iVisible++)
                    {
                        if (!lstFieldVisible[iVisible].IsExpandableResolved)
                            if (lstFieldVisible[iVisible].Name.Equals(records.SummaryResults[index].SourceField.Name))
                            {
                                excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, level, iVisible);
                                excelWorkSheetRow.Cells[iVisible + level].Value = records.SummaryResults[index].Value != null ? records.SummaryResults[index].Value : records.SummaryResults[index].DisplayText;
                                // A Tag of "HL", "HC" or "HR" sets left, center or right
                                // alignment. Any other Tag on a field with a XamNumericEditor
                                // style is read as a format item: the text after "{0:" minus the
                                // last character becomes the Excel format. For example,
                                // "{0:#,##0.00}" gives start 3 and length 12 - 0 - 3 - 1 = 8,
                                // which yields "#,##0.00".
                                if (lstFieldVisible[iVisible].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[iVisible].Tag.ToString()))
                                {
                                    string strTag = lstFieldVisible[iVisible].Tag.ToString();
                                    if (strTag.Equals("HL"))
                                        excelWorkSheetRow.Cells[iVisible + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                    else if (strTag.Equals("HC"))
                                        excelWorkSheetRow.Cells[iVisible + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                    else if (strTag.Equals("HR"))
                                        excelWorkSheetRow.Cells[iVisible + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                    else if (lstFieldVisible[iVisible].Settings.EditorStyle != null && lstFieldVisible[iVisible].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                        excelWorkSheetRow.Cells[iVisible + level].CellFormat.FormatString = strTag.Substring(strTag.IndexOf("{0:") + 3, strTag.Length - strTag.IndexOf("{0:") - 3 - 1);
                                }
                                break;
                            }
                    }
                }
            }
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Writes labels at the current row without an emptiness check, then moves the counter past
        /// it. Freeze settings are overwritten on every call, so the last header written decides
        /// FrozenRows, which is 1 plus its level.
        /// </summary>
        private WorksheetRow MakeWorkSheetHeaderRow(Record record, bool isShowAll)
        {
            int level = GetHierarchichalLevel(record);
            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            excelWorksheet.DisplayOptions.PanesAreFrozen = true;
            excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenRows = 1 + level;
            excelWorkSheetRow.OutlineLevel = level;
            if (level == 0) excelWorkSheetRow.Hidden = false;
            else
            {
                // A nested header is hidden when its parent is collapsed; the parent comes from
                // ParentRecord when that is a group, and from ParentDataRecord otherwise.
                if (record.ParentRecord.GetType() == typeof(GroupByRecord))
                    excelWorkSheetRow.Hidden = record.ParentRecord.IsExpanded ? false : true;
                else
                    excelWorkSheetRow.Hidden = record.ParentDataRecord.IsExpanded ? false : true;
            }
            if (!isShowAll)
            {
                // Labels come from this record's own layout, unlike data cells. An expandable
                // field is skipped but still takes its index, which leaves an empty column in its
                // place.
                List<Field> lstVisible = record.FieldLayout.Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                for (int i = 0; i < lstVisible.Count; i++)
                {
                    if (!lstVisible[i].IsExpandableResolved)
                    {
                        excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
                        excelWorkSheetRow.Cells[i + level].Value = lstVisible[i].Label.ToString();
                        // Each near-edge fixed field moves the frozen column count to just past
                        // itself, so the rightmost such field wins.
                        if (lstVisible[i].FixedLocation == FixedFieldLocation.FixedToNearEdge)
                            excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenColumns = i + level + 1;
                        // The width is the whole pixels of the resolved cell width times 35; for
                        // example, 100.6 gives 100 * 35 = 3500.
                        excelWorkSheetRow.Worksheet.Columns[i + level].Width = Convert.ToInt32(Math.Floor(lstVisible[i].CellWidthResolved)) * 35;
                    }
                }
            }
            else
            {
                // Show-all headers are the column names of the DataTable behind the record's
                // DataRowView, hidden columns included.
                DataRecord dtRecord = record as DataRecord;
                System.Data.DataRowView drwIsShowAll = dtRecord.DataItem as System.Data.DataRowView;
                for (int iAll = 0; iAll < drwIsShowAll.DataView.Table.Columns.Count; iAll++)
                {
                    excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, iAll);
                    excelWorkSheetRow.Cells[iAll + level].Value = drwIsShowAll.DataView.Table.Columns[iAll].ColumnName.ToString();
                }
            }
            excelWorksheetCounter++;
            return excelWorkSheetRow;
        }

        private WorksheetRow FormatHeaderCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = Colors.LightGray;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;
            return excelWorkSheetRow;
        }

        private WorksheetRow FormatSummaryCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Writes one group or data record, indented by its level, at the current row or at the
        /// next one if the current row is filled, then moves the counter past it.
        /// </summary>
        private WorksheetRow MakeWorkSheetRow(Record record, bool isShowAll)
        {
            int level = GetHierarchichalLevel(record);
            DataRecord dtRecord = record as DataRecord;
            GroupByRecord groupRecord = record as GroupByRecord;
            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                excelWorksheetCounter++;
                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            }
            // Top-level rows are reset to the default visibility and outline level.
            if (record != null && level > 0)
            {
                if (record.ParentRecord.GetType() == typeof(GroupByRecord))
                    excelWorkSheetRow.Hidden = record.ParentRecord.IsExpanded ? false : true;
                else
                    excelWorkSheetRow.Hidden = record.ParentDataRecord.IsExpanded ? false : true;
                excelWorkSheetRow.OutlineLevel = level;

            }
            else
            {
                excelWorkSheetRow.Hidden = false;
                excelWorkSheetRow.OutlineLevel = 0;
            }
            // Data values are copied raw, not as displayed text. A field with a DateTextBox editor
            // style gets the current culture's short date pattern as its format, and its Tag is
            // not read; other fields follow the same Tag rules as summary cells.
            if (record.GetType() == typeof(DataRecord) && dtRecord != null)
            {
                if (!isShowAll)
                {
                    for (int i = 0; i < lstFieldVisible.Count; i++)
                    {
                        // Cells are looked up by each field's Index from the first layout's list.
                        if (!dtRecord.Cells[lstFieldVisible[i].Index].Field.IsExpandableResolved)
                        {
                            excelWorkSheetRow.Cells[i + level].Value = dtRecord.Cells[lstFieldVisible[i].Index].Value;
                            if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("DateTextBox"))
                                excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                            else if (lstFieldVisible[i].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[i].Tag.ToString()))
                            {
                                string strTag = lstFieldVisible[i].Tag.ToString();
                                if (strTag.Equals("HL"))
                                    excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                else if (strTag.Equals("HC"))
                                    excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                else if (strTag.Equals("HR"))
                                    excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                else if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                    excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = strTag.Substring(strTag.IndexOf("{0:") + 3, strTag.Length - strTag.IndexOf("{0:") - 3 - 1);
                            }
                        }
                    }
                }
                else
                {
                    // In show-all mode, every column of the underlying DataTable is read from the
                    // DataRowView by name.
                    System.Data.DataRowView drwIsShowAll = dtRecord.DataItem as System.Data.DataRowView;
                    for (int iAll = 0; iAll < drwIsShowAll.DataView.Table.Columns.Count; iAll++)
                        excelWorkSheetRow.Cells[iAll + level].Value = drwIsShowAll[drwIsShowAll.DataView.Table.Columns[iAll].ColumnName];
                }
            }
            else
            {
                // A group row puts its description in the first indented column, then styles one
                // cell per field of its first child's layout, starting at that column.
                excelWorkSheetRow.Cells[level].Value = groupRecord.Description;
                for (int i = 0; i < groupRecord.ChildRecords[0].FieldLayout.Fields.Count; i++)
                    FormatGroupByRecordCells(excelWorkSheetRow, level, i);
            }
            excelWorksheetCounter++;
            return excelWorkSheetRow;

        }

        private WorksheetRow FormatGroupByRecordCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.BottomBorderColor = System.Windows.Media.Colors.Black;
            excelWorkSheetRow.Cells[i + level].CellFormat.LeftBorderColor = System.Windows.Media.Colors.LightBlue;
            excelWorkSheetRow.Cells[i + level].CellFormat.BottomBorderStyle = CellBorderLineStyle.Medium;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = System.Windows.Media.Colors.LightBlue;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Counts ancestors, stepping through ParentRecord when it is a group record and otherwise
        /// jumping to ParentDataRecord, so expandable field records in between are not counted. For
        /// example, take a child-band data record under a data record inside one group. Its
        /// ParentRecord is an expandable field record, so the step goes to the parent data record
        /// (level 1). That record's ParentRecord is the group (level 2), which has no parent, so
        /// the result is 2.
        /// </summary>
        int GetHierarchichalLevel(Record record)//level 0, first index.
        {
            int level = 0;
            while (record.ParentDataRecord != null || record.ParentRecord != null)
            {
                if (record.ParentRecord.GetType() == typeof(GroupByRecord))
                {
                    level++;
                    record = record.ParentRecord;
                }
                else
                {
                    level++;
                    record = record.ParentDataRecord;
                }
            }
            return level;
        }
    }
}
