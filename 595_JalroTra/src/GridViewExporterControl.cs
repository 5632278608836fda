/*
 * Writes the records of an Infragistics XamDataGrid into an Infragistics Excel worksheet, turning
 * grid nesting into Excel outline levels and shifting each nested row right by its depth. Both
 * Export overloads reset the shared state (workbook, worksheet, excelWorksheetCounter,
 * lstFieldVisible, levelGroup) and then call ExportXamDataGridRecords. That method walks the
 * record tree recursively: it writes a header before the first data record of each collection, one
 * row per record, and a summary row after every collection. Row writers share
 * excelWorksheetCounter as the next row to write and use CheckEmptyRow to avoid overwriting a row
 * that already holds values. The file-path overload also rebinds the grid to a copied table during
 * export and then opens the saved file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Excel;
using System.Data;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using SmErrorLib;

namespace JalroTra
{
    public class GridViewExporterControl
    {
        /// <summary>
        /// Workbook and sheet being built; they are replaced on every Export call.
        /// </summary>
        public Workbook excelWorkbook;
        public Worksheet excelWorksheet;
        /// <summary>
        /// Index of the worksheet row that the next writer targets; writers advance it after
        /// writing, or before writing if the row already has values.
        /// </summary>
        public int excelWorksheetCounter;
        /// <summary>
        /// Visible fields of the grid's first field layout, taken at the start of Export; data and
        /// summary cells use their position in this list as the column index before the level
        /// offset.
        /// </summary>
        List<Infragistics.Windows.DataPresenter.Field> lstFieldVisible;
        /// <summary>
        /// Deepest outline level reached by a summary row so far in this export; -1 means none yet.
        /// </summary>
        private int levelGroup = -1;

        public GridViewExporterControl()
        {

        }
        /// <summary>
        /// Exports to a file; isShowAll writes every column of the bound DataTable instead of only
        /// the visible grid fields.
        /// </summary>
        public void Export(XamDataGrid xamDataGrid, string FileName, bool isShowAll)
        {
            DataView dv_save = null;
            try
            {
                lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();

                excelWorksheetCounter = 0;
                levelGroup = -1;
                // The .xlsx extension selects the Excel 2007 format; any other name uses the
                // Workbook default format.
                if (FileName.EndsWith(".xlsx"))
                    excelWorkbook = new Workbook(WorkbookFormat.Excel2007);
                else
                    excelWorkbook = new Workbook();
                excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");

                var records = xamDataGrid.RecordManager.GetFilteredInDataRecords();
                Infragistics.Windows.DataPresenter.DataRecord[] rc = records.ToArray();

                // The grid is bound to a DataView; a copy of its table replaces the source while
                // exporting, and the original view is kept in dv_save so it can be restored
                // afterwards.
                DataTable dt = (xamDataGrid.DataSource as DataView).ToTable();
                dv_save = xamDataGrid.DataSource as DataView;

                xamDataGrid.DataSource = dt.DefaultView;
                // Marks every row of the copied table as unchanged.
                dt.AcceptChanges();

                // Records are read after rebinding, so they come from the copied table.
                ExportXamDataGridRecords(xamDataGrid.Records, isShowAll);
                excelWorkbook.Save(FileName);

                // Opens the saved file with the program the shell associates with it.
                if (File.Exists(FileName))
                {
                    Process process = Process.Start(FileName);
                }
                excelWorksheetCounter = 0;

                xamDataGrid.DataSource = dv_save;
            }
            catch (Exception err)
            {
                // dv_save is assigned before the source is swapped, so null here means the grid
                // was never rebound and there is nothing to restore.
                if (dv_save != null) xamDataGrid.DataSource = dv_save;
                // Failures are handed to ErrorLog.CatchMessage and do not propagate out of Export.
                ErrorLog.CatchMessage(err);
            }
        }

        /// <summary>
        /// Stream overload: no rebinding, visible fields only, the default workbook format, and
        /// nothing is opened afterwards.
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
            catch (Exception err)
            {
                ErrorLog.CatchMessage(err);
            }
        }

        /// <summary>
        /// Recursive walk over one record collection; row order in the sheet follows the walk, and
        /// each collection ends with its own summary row.
        /// </summary>
        void ExportXamDataGridRecords(RecordCollectionBase records, bool isShowAll)
        {
            // Exact type match. Each group that has children and whose description lacks "(0
            // items)" gets a group row, followed by its children.
            if (records.GetType() == typeof(GroupByRecordCollection))
            {
                foreach (Record groupByRecord in records)
                {
                    GroupByRecord grbyrcd = (GroupByRecord)groupByRecord;
                    if (grbyrcd.HasChildren && !grbyrcd.Description.Contains("(0 items)"))
                    {
                        MakeWorkSheetRow(grbyrcd, isShowAll);
                        ExportXamDataGridRecords(grbyrcd.ChildRecords, isShowAll);
                    }
                }
            }
            else
            {
                foreach (Record record in records)
                {
                    Infragistics.Windows.DataPresenter.DataRecord dataRecoed = record as Infragistics.Windows.DataPresenter.DataRecord;

                    // A header is written only before a data record at index 0, so every nested
                    // child collection gets its own header row.
                    if (dataRecoed != null && record.Index == 0)
                    {
                        MakeWorkSheetHeaderRow(record, isShowAll);
                    }

                    MakeWorkSheetRow(record, isShowAll);

                    if (record.HasChildren)
                    {
                        if (dataRecoed != null)
                        {
                            // For a data record with children, the walk continues with the
                            // children of its last child record, going down two levels.
                            ExportXamDataGridRecords(dataRecoed.ChildRecords[dataRecoed.ChildRecords.Count - 1].ChildRecords, isShowAll);
                        }
                        else
                        {
                            // A record that is not a data record but has children is treated as a
                            // group-by record.
                            GroupByRecord grbyrcd = record as GroupByRecord;
                            ExportXamDataGridRecords(grbyrcd.ChildRecords, isShowAll);
                        }
                    }
                }
            }
            // Runs after every collection at every depth, including groups, so nested summaries
            // appear right after their rows.
            MakeWorkSheetSummaryRow(records);
        }

        /// <summary>
        /// Returns true when no cell in the row has a value; cells that carry only formatting count
        /// as empty.
        /// </summary>
        bool CheckEmptyRow(WorksheetRow excelWorkSheetRow)
        {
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
        /// Writes summary values for a collection. The counter is not advanced afterwards, so the
        /// next writer's CheckEmptyRow moves past this row only when a value was written to it.
        /// </summary>
        WorksheetRow MakeWorkSheetSummaryRow(RecordCollectionBase records)
        {
            // Depth is taken from the collection's last record.
            int level = GetHierarchichalLevel(records[records.Count - 1]);
            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

            // Summaries of a group-by collection sit one outline level below its groups; e.g.
            // top-level groups at level 0 give a summary at outline level 1.
            if (records.GetType() == typeof(GroupByRecordCollection))
            {
                level++;
            }

            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                excelWorksheetCounter++;
                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            }
            if (records.SummaryResults.Records.ParentRecord != null)
                excelWorkSheetRow.Hidden = !records.SummaryResults.Records.ParentRecord.IsExpanded;
            // The outline level is set here, before level may be raised below for column
            // placement.
            excelWorkSheetRow.OutlineLevel = level;

            // For a group-by summary that is shallower than the deepest summary seen, the deepest
            // level is used as the column offset, so its values line up under the deeper data
            // columns. For example, with levelGroup 2 and level 1, cells go to k + 2.
            if (levelGroup < level)
            {
                levelGroup = level;
            }
            else if (levelGroup > level && records.GetType() == typeof(GroupByRecordCollection))
            {
                level = levelGroup;
            }

            for (int j = 0; j < records.SummaryResults.Count; j++)
            {

                // Each summary with a source field is matched by name to the first visible
                // non-expandable field; its value, or DisplayText when the value is null, goes
                // into column k + level in bold.
                if (records.SummaryResults[j].SourceField != null)
                {
                    for (int k = 0; k < lstFieldVisible.Count; k++)
                    {
                        if (!lstFieldVisible[k].IsExpandableResolved)
                            if (lstFieldVisible[k].Name.Equals(records.SummaryResults[j].SourceField.Name))
                            {
                                excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, level, k);
                                excelWorkSheetRow.Cells[k + level].Value = records.SummaryResults[j].Value != null ? records.SummaryResults[j].Value : records.SummaryResults[j].DisplayText;
                                // The field Tag can align the cell ("HL", "HC" or "HR") or, for
                                // numeric editor fields, give a format. The text between "{0:" and
                                // the last character becomes the Excel format string; e.g.
                                // "{0:#,##0}" has start 3 and length 9 - 0 - 3 - 1 = 5, which
                                // gives "#,##0".
                                if (lstFieldVisible[k].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[k].Tag.ToString()))
                                {
                                    string valueTag = lstFieldVisible[k].Tag.ToString();
                                    if (valueTag.Equals("HL"))
                                    {
                                        excelWorkSheetRow.Cells[k + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                    }
                                    else if (valueTag.Equals("HC"))
                                    {
                                        excelWorkSheetRow.Cells[k + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                    }
                                    else if (valueTag.Equals("HR"))
                                    {
                                        excelWorkSheetRow.Cells[k + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                    }
                                    else if (lstFieldVisible[k].Settings.EditorStyle != null && lstFieldVisible[k].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                    {
                                        excelWorkSheetRow.Cells[k + level].CellFormat.FormatString = valueTag.Substring(valueTag.IndexOf("{0:") + 3, valueTag.Length - valueTag.IndexOf("{0:") - 3 - 1);
                                    }
                                }
                                break;
                            }
                    }
                }
            }
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Writes a header row at the record's depth and always advances the counter past it.
        /// </summary>
        WorksheetRow MakeWorkSheetHeaderRow(Infragistics.Windows.DataPresenter.Record record, bool isShowAll)
        {
            int level = GetHierarchichalLevel(record);

            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

            // Each header call resets the frozen rows to 1 + level, so the last header written
            // decides the frozen pane.
            excelWorksheet.DisplayOptions.PanesAreFrozen = true;
            excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenRows = 1 + level;
            excelWorkSheetRow.OutlineLevel = level;

            // Top-level headers are shown; nested ones are hidden when their parent record is
            // collapsed.
            if (level == 0)
            {
                excelWorkSheetRow.Hidden = false;
            }
            else
            {
                if (record.ParentRecord.GetType() == typeof(GroupByRecord))
                {
                    excelWorkSheetRow.Hidden = !record.ParentRecord.IsExpanded;
                }
                else
                {
                    excelWorkSheetRow.Hidden = !record.ParentDataRecord.IsExpanded;
                }
            }

            if (!isShowAll)
            {
                // Labels come from the visible fields of this record's own layout, and expandable
                // fields leave an empty column.
                List<Infragistics.Windows.DataPresenter.Field> lstField = record.FieldLayout.Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                for (int i = 0; i < lstField.Count; i++)
                {
                    if (!lstField[i].IsExpandableResolved)
                    {
                        excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
                        excelWorkSheetRow.Cells[i + level].Value = lstField[i].Label.ToString();
                        // A field fixed to the near side freezes every column up to and including
                        // its own.
                        if (lstField[i].FixedLocation == FixedFieldLocation.FixedToNearSide)
                        {
                            excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenColumns = (i + level) + 1;
                        }
                        // Column width is the whole-number grid cell width times 35; e.g. 100
                        // becomes 3500.
                        excelWorkSheetRow.Worksheet.Columns[i + level].Width = Convert.ToInt32(Math.Floor(lstField[i].CellWidthResolved)) * 35;
                    }
                }
            }
            else
            {
                // With isShowAll, every DataTable column name becomes a header, including columns
                // hidden in the grid.
                DataRecord dataRecord = record as DataRecord;
                DataRowView dataRowView = dataRecord.DataItem as DataRowView;

                for (int i = 0; i < dataRowView.DataView.Table.Columns.Count; i++)
                {
                    excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
                    excelWorkSheetRow.Cells[i + level].Value = dataRowView.DataView.Table.Columns[i].ColumnName.ToString();
                }
            }
            excelWorksheetCounter++;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Header cells get a solid light gray fill.
        /// </summary>
        WorksheetRow FormatHeaderCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = System.Drawing.Color.LightGray;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Summary cells are set in bold.
        /// </summary>
        WorksheetRow FormatSummaryCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Writes one data or group row at the record's depth and advances the counter past it.
        /// </summary>
        WorksheetRow MakeWorkSheetRow(Record record, bool isShowAll)
        {
            int level = GetHierarchichalLevel(record);
            DataRecord dataRecord = record as DataRecord;
            GroupByRecord groupByRecord = record as GroupByRecord;

            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

            // Moves down one row if the current row already holds values, so a summary row is not
            // overwritten.
            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                excelWorksheetCounter++;
                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            }

            // Nested rows are hidden when their parent is collapsed and get their depth as outline
            // level; top-level rows are shown at outline level 0.
            if (record != null && level > 0)
            {
                if (record.ParentRecord.GetType() == typeof(GroupByRecord))
                {
                    excelWorkSheetRow.Hidden = !record.ParentRecord.IsExpanded;
                }
                else
                {
                    excelWorkSheetRow.Hidden = !record.ParentDataRecord.IsExpanded;
                }
                excelWorkSheetRow.OutlineLevel = level;
            }
            else
            {
                excelWorkSheetRow.Hidden = false;
                excelWorkSheetRow.OutlineLevel = 0;
            }


            // Only exact DataRecord instances are written as data; every other record goes to the
            // group branch.
            if (record.GetType() == typeof(DataRecord) && dataRecord != null)
            {
                if (!isShowAll)
                {
                    // Cells follow lstFieldVisible order, and each value is read through the
                    // field's Index. Expandable fields keep their column position but leave the
                    // cell empty.
                    for (int i = 0; i < lstFieldVisible.Count; i++)
                    {
                        if (!(dataRecord.Cells[lstFieldVisible[i].Index].Field.IsExpandableResolved))
                        {
                            excelWorkSheetRow.Cells[i + level].Value = dataRecord.Cells[lstFieldVisible[i].Index].Value;
                            // Date text box fields use the current thread culture's short date
                            // pattern; other fields fall back to the Tag rules that the summary
                            // row also uses.
                            if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("DateTextBox"))
                            {
                                excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                            }
                            else if (lstFieldVisible[i].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[i].Tag.ToString()))
                            {
                                string valueTag = lstFieldVisible[i].Tag.ToString();
                                if (valueTag.Equals("HL"))
                                {
                                    excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                }
                                else if (valueTag.Equals("HC"))
                                {
                                    excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                }
                                else if (valueTag.Equals("HR"))
                                {
                                    excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                }
                                else if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                {
                                    excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = valueTag.Substring(valueTag.IndexOf("{0:") + 3, valueTag.Length - valueTag.IndexOf("{0:") - 3 - 1);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With isShowAll, every column of the underlying row is written by name, in
                    // table order.
                    DataRowView dataRowView = dataRecord.DataItem as DataRowView;

                    for (int i = 0; i < dataRowView.DataView.Table.Columns.Count; i++)
                    {
                        excelWorkSheetRow.Cells[i + level].Value = dataRowView[dataRowView.DataView.Table.Columns[i].ColumnName];
                    }
                }
            }
            else
            {
                // The group description goes in the first column at this depth. Fill and borders
                // span as many cells as the first child's layout has fields.
                excelWorkSheetRow.Cells[level].Value = groupByRecord.Description;

                for (int i = 0; i < groupByRecord.ChildRecords[0].FieldLayout.Fields.Count; i++)
                {
                    FormatGroupByRecordCells(excelWorkSheetRow, level, i);
                }
            }
            excelWorksheetCounter++;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Group row cells get a light blue fill and a thin black bottom border.
        /// </summary>
        WorksheetRow FormatGroupByRecordCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.BottomBorderColor = System.Drawing.Color.Black;
            excelWorkSheetRow.Cells[i + level].CellFormat.LeftBorderColor = System.Drawing.Color.LightBlue;
            excelWorkSheetRow.Cells[i + level].CellFormat.BottomBorderStyle = CellBorderLineStyle.Thin;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = System.Drawing.Color.LightBlue;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Counts ancestors to find depth: a step goes to ParentRecord when that is a GroupByRecord
        /// and to ParentDataRecord otherwise. For example, a data record inside two levels of
        /// grouping returns 2.
        /// </summary>
        int GetHierarchichalLevel(Infragistics.Windows.DataPresenter.Record record)
        {
            int level = 0;
            while (record.ParentDataRecord != null || record.ParentRecord != null)
            {
                if (record.ParentRecord.GetType() == typeof(GroupByRecord))
                {
                    level += 1;
                    record = record.ParentRecord;
                }
                else
                {
                    level += 1;
                    record = record.ParentDataRecord;
                }
            }
            return level;
        }
    }
}
