/*
 * Writes the rows of a master XamDataGrid and a related detail grid into one Excel worksheet,
 * saves the workbook and opens the saved file. Export resets the shared state and writes a bare
 * caption row when the master grid is empty. It then hands the master records to
 * ExportXamDataGridRecords, which writes a header before the first data record, one sheet row per
 * master record with its matching detail rows to the right, and a closing summary row. All writers
 * share excelWorksheetCounter as the current row index and use lstFieldVisible and
 * lstFieldVisible2 to fix column positions. Master fields take columns 0..n-1 and detail fields
 * follow from column n, each shifted right by the record's grouping level. isShowAll switches
 * every step from the visible grid fields to all columns of the underlying DataTables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Infragistics.Excel;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using Color = System.Drawing.Color;
using FontStyle = System.Drawing.FontStyle;
using Thread = System.Threading.Thread;
using System.Windows;



  namespace LorlaNor 
{
/// <summary>
    /// Class to make the export from the Grid to Excel
    /// </summary> 
    public class GridViewExporter2
    {
        /// <summary>
        /// Workbook being built; a new one is created on each Export call and receives a single
        /// worksheet.
        /// </summary>
        public Workbook excelWorkbook;
        public Worksheet excelWorksheet;
        /// <summary>
        /// Zero-based index of the sheet row to write next; each writer reads it, may skip past a
        /// row that already holds master values, and advances it when done.
        /// </summary>
        public int excelWorksheetCounter;
        /// <summary>
        /// Highest summary level seen since the last Export, with -1 meaning none yet;
        /// MakeWorkSheetSummaryRow offsets summary cells by at least this many columns.
        /// </summary>
        private int levelGroup = -1;
        /// <summary>
        /// Visible fields of the master grid's first field layout; their list positions are the
        /// master column indexes, and CheckEmptyRow tests exactly this many cells.
        /// </summary>
        List<Field> lstFieldVisible;
        /// <summary>
        /// Visible fields of the detail grid's first field layout; their columns start right after
        /// the master fields.
        /// </summary>
        List<Field> lstFieldVisible2;
        public GridViewExporter2()
        {
        }

        /// <summary>
        /// Builds the workbook for both grids and saves it to FileName; sRelationKey lists the
        /// ';'-separated columns that link a master row to its detail rows. Any exception is passed
        /// to ErrorLog.CatchMessage instead of propagating.
        /// </summary>
        public void Export(XamDataGrid xamDataGrid, XamDataGrid xamDataGrid2, string sRelationKey, string FileName, bool isShowAll)
        {
            try
            {
                // Both lists are taken before any row is written, since every writer indexes
                // columns by them.
                lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility== Visibility.Visible).ToList();
                lstFieldVisible2 = xamDataGrid2.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                excelWorksheetCounter = 0;
                // Reset so the first summary row sets levelGroup to its own level.
                levelGroup = -1;
                // An .xlsx name selects the Excel 2007 format; any other name uses the workbook's
                // default format.
                if (FileName.EndsWith(".xlsx"))
                {
                    excelWorkbook = new Workbook(WorkbookFormat.Excel2007);
                }
                else
                {
                    excelWorkbook = new Workbook();
                }

                excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");

                // With no master records, ExportXamDataGridRecords writes no header, so the
                // captions go to row 0 here without a level offset. The counter stays at 0; the
                // summary step later finds that row not empty and moves on to row 1.
                if (xamDataGrid.Records.Count == 0)
                {
                    WorksheetRow headerRow = excelWorksheet.Rows[excelWorksheetCounter];
                    
                    for (int i =0; i < lstFieldVisible.Count ; i++)
                    {
                        if (!lstFieldVisible[i].IsExpandableResolved)
                        {
                            headerRow = FormatHeaderCells(headerRow, 0, i);
                            headerRow.Cells[i].Value = lstFieldVisible[i].Label.ToString();
                            // Column width is the grid cell width rounded down and scaled by 35,
                            // e.g. a width of 80.6 becomes 80 * 35 = 2800.
                            headerRow.Worksheet.Columns[i].Width = Convert.ToInt32(Math.Floor(lstFieldVisible[i].CellWidthResolved)) * 35;
                        }
                    }

                   
                    // j is the sheet column, starting right after the master fields, and j1 walks
                    // lstFieldVisible2. Both advance on every pass, including skipped expandable
                    // fields, so each detail field keeps a fixed column.
                    int j1 = 0;
                    for (int j = lstFieldVisible.Count; j1 < lstFieldVisible2.Count; j++)
                    {
                        if (!lstFieldVisible2[j1].IsExpandableResolved)
                        {
                            headerRow = FormatHeaderCells(headerRow, 0, j);
                            headerRow.Cells[j].Value = lstFieldVisible2[j1].Label.ToString();
                            headerRow.Worksheet.Columns[j].Width = Convert.ToInt32(Math.Floor(lstFieldVisible2[j1].CellWidthResolved)) * 35;
                        }

                        j1++;
                    }
                }

                // Writes header, data, detail and summary rows starting at the current counter.
                ExportXamDataGridRecords(xamDataGrid.Records, xamDataGrid2.Records, sRelationKey, isShowAll);
                excelWorkbook.Save(FileName);
                if (File.Exists(FileName))
                {
                    // Opens the saved file with the program the system associates with its
                    // extension.
                    Process.Start(FileName);
                }
                
                excelWorksheetCounter = 0;
            }
            catch (Exception e2)
            {
                ErrorLog.CatchMessage(e2);
            }
        }


        /// <summary>
        /// Export XamDataGrid records to excel worksheet
        /// </summary>
        /// <param name="records">collection of records to be exported</param>
        /// <param name="records2">collection of detail records related to the exported records</param>
        /// <param name="sRelationKey">relation columns separated by ';'</param>
        /// <param name="isShowAll">export all data columns instead of the visible fields</param>
        private void ExportXamDataGridRecords(RecordCollectionBase records, RecordCollectionBase records2, string sRelationKey, bool isShowAll)
        {
            // Only the top-level record collection is walked here; nested records are not iterated
            // by this loop.
            foreach (Record record in records)
            {
                // The header is written when the first data record is reached, at that record's
                // level, and before the filter check, so it appears even if that record is
                // filtered out. The first detail record, if any, supplies the detail column names
                // in show-all mode.
                if (record is DataRecord && record.Index == 0)
                {
                    if (records2.Count > 0)
                        MakeWorkSheetHeaderRow(record, records2[0], isShowAll);
                    else
                        MakeWorkSheetHeaderRow(record, null, isShowAll);
                }
               // Filtered-out records are dropped only when exporting visible fields; show-all
               // exports them too.
               if (record is DataRecord && !isShowAll && (record as DataRecord).IsFilteredOut == true)
                    continue;

                MakeWorkSheetRow(record, records2, sRelationKey, isShowAll);
            }

            // One summary row closes the collection after all its records.
            MakeWorkSheetSummaryRow(records, isShowAll);
        }
        /// <summary>
        /// A row counts as empty when each of its first lstFieldVisible.Count cells is null; cells
        /// further right, such as detail columns, are not checked. With no visible master fields
        /// every row counts as empty.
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
        /// <summary>
        /// Writes the summary results of a record collection into one bold row and returns it. The
        /// outline level comes from the last record's depth, plus one when the collection is
        /// exactly a GroupByRecordCollection, e.g. a last record at depth 1 in such a collection
        /// gives level 2.
        /// </summary>
        private WorksheetRow  MakeWorkSheetSummaryRow(RecordCollectionBase records, bool isShowAll)
        {

            int level = 0;
            if (records.Count > 0)
                level = GetHierarchichalLevel(records[records.Count - 1]);
            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            if (records.GetType() == typeof(GroupByRecordCollection ))
                level= level+1;
            // Moves to the next row when the current one already holds master values, so the
            // summary does not overwrite data.
            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                excelWorksheetCounter++;
                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            }
                // A summary belonging to a nested collection is hidden whenever its parent record
                // is collapsed.
                if (records.SummaryResults.Records.ParentRecord != null)
                    excelWorkSheetRow.Hidden = (!records.SummaryResults.Records.ParentRecord.IsExpanded);
            excelWorkSheetRow.OutlineLevel = level;
 
            // The outline level set above stays as computed, but the cell offset is raised to the
            // highest level seen so far: with levelGroup 2 and level 0, cells go two columns right
            // while the outline level stays 0.
            if (levelGroup < level)
            {
                levelGroup = level;
            }
            else if (levelGroup > level)
            {
                level = levelGroup;
            }

            // Summaries without a source field are skipped; each remaining summary goes in the
            // column of the field it summarizes.
            for (int j = 0; j < records.SummaryResults.Count; j++)
            {
                if (records.SummaryResults[j].SourceField != null)
                {
                    if (!isShowAll)
                    {
                        for (int i = 0; i < lstFieldVisible.Count; i++)
                        {
                            // Matched by name among visible, non-expandable master fields; the
                            // break below makes the first match win.
                            if (!lstFieldVisible[i].IsExpandableResolved && lstFieldVisible[i].Name.Equals(records.SummaryResults[j].SourceField.Name))
                            {
                                
                                excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, level, i);

                                // A non-null value whose format string is wrapped in braces is
                                // written raw so Excel keeps it as a number; otherwise the grid's
                                // formatted DisplayText is written.
                                excelWorkSheetRow.Cells[i + level].Value = records.SummaryResults[j].Value != null &&
                                                                              records.SummaryResults[j].SummaryDefinition
                                                                                     .StringFormat.StartsWith("{") &&
                                                                              records.SummaryResults[j].SummaryDefinition
                                                                                     .StringFormat.EndsWith("}")
                                                                                  ? records.SummaryResults[j].Value
                                                                                  : records.SummaryResults[j].DisplayText;
                                // Tag HL, HC or HR sets left, center or right alignment; any other
                                // tag on a numeric editor field is read as a format pattern.
                                if (lstFieldVisible[i].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[i].Tag.ToString()))
                                {
                                    String sTag = lstFieldVisible[i].Tag.ToString();
                                    // The numeric format is the text after '{0:' minus the final
                                    // character: tag '{0:N2}' gives start 0 + 3 = 3 and length 6 -
                                    // 0 - 3 - 1 = 2, i.e. 'N2'.
                                    if (sTag.Equals("HL"))
                                            excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                    else if (sTag.Equals("HC"))
                                        excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                    else if (sTag.Equals("HR"))
                                        excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                    else if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                        excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = sTag.Substring(sTag.IndexOf("{0:") + 3, sTag.Length - sTag.IndexOf("{0:") - 3 - 1);
                                }
                                break;
                            }
                        }
                    }
                    else
                    { 

                        // Show-all mode places each summary at the index of its source column in
                        // the DataTable behind the grid's DataView source.
                        DataView dv = records.DataPresenter.DataSource as DataView;
                        for (int i = 0; i < dv.Table.Columns.Count; i++)
                        {
                            if (dv.Table.Columns[i].ColumnName.Equals(records.SummaryResults[j].SourceField.Name))
                            {
                                excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, level, i);
                                excelWorkSheetRow.Cells[i + level].Value = records.SummaryResults[j].Value != null &&
                                                                              records.SummaryResults[j].SummaryDefinition
                                                                                     .StringFormat.StartsWith("{") &&
                                                                              records.SummaryResults[j].SummaryDefinition
                                                                                     .StringFormat.EndsWith("}")
                                                                                  ? records.SummaryResults[j].Value
                                                                                  : records.SummaryResults[j].DisplayText;
                                // Alignment and number format are borrowed from the visible field
                                // of the same name, and only when exactly one such field exists.
                                IEnumerable<Field> fields = from p in lstFieldVisible
                                                            where p.Name == dv.Table.Columns[i].ColumnName
                                                            select p;
                                if (fields.Count () == 1 )
                                {
                                    Field FieldTmp = fields.First();
                                    if (FieldTmp.Tag != null && !string.IsNullOrEmpty(FieldTmp.Tag.ToString()))
                                    {
                                        String sTag = FieldTmp.Tag.ToString();
                                        if (sTag.Equals("HL"))
                                            excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                        else if (sTag.Equals("HC"))
                                            excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                        else if (sTag.Equals("HR"))
                                            excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                        else if (FieldTmp.Settings.EditorStyle != null && FieldTmp.Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                        {
                                            excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = sTag.Substring(sTag.IndexOf("{0:") + 3, sTag.Length - sTag.IndexOf("{0:") - 3 - 1);
                                            string address = excelWorkSheetRow.Cells[i + level].ToString();
                                            // Column letters are taken from between the first and
                                            // last '$' of the cell's string form, e.g. '$C$10'
                                            // gives 'C'.
                                            string columnAddress = address.Substring(address.IndexOf('$') + 1, address.LastIndexOf('$') - (address.IndexOf('$') + 1));
                                            // The value written above is replaced by a SUM from
                                            // sheet row 1 to the row just above this one: a
                                            // summary at zero-based Index 9 gets '=SUM(C1:C9)',
                                            // Excel rows 1 to 9 being indexes 0 to 8.
                                            excelWorkSheetRow.Cells[i + level].ApplyFormula("=SUM(" + columnAddress + "1:" + columnAddress + (excelWorkSheetRow.Index.ToString()) + ")");
                                            
                                        }
                                    }
                                   
                                }
                                // Stops at the first table column with the matching name.
                                break;
                            }
                        }

                    }
                }
            }

          return excelWorkSheetRow;
        }
        /// <summary>
        /// Create header row of grid view 
        /// </summary>
        /// <param name="record">contains fields in the header</param>
        /// <param name="record2">detail record that contains the fields of the second grid</param>
        /// <param name="isShowAll">export all data columns instead of the visible fields</param>
        /// <returns> a worksheet row that represent the header </returns>
        private WorksheetRow MakeWorkSheetHeaderRow(Record record, Record record2, bool isShowAll)
        {
            // The first record's depth sets both the column offset of the captions and how many
            // rows are frozen: a top-level record freezes 1 row, a record one level down freezes
            // 2.
            int level = GetHierarchichalLevel(record);
            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            excelWorksheet.DisplayOptions.PanesAreFrozen = true;
            excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenRows = 1 + level;
            excelWorkSheetRow.OutlineLevel = level;
            if (level == 0)
            {
                excelWorkSheetRow.Hidden = false;
            }
            else
            {
                // A nested header row is hidden while its parent data record is collapsed.
                excelWorkSheetRow.Hidden = (!record.ParentDataRecord.IsExpanded);
                
            }

            if (!isShowAll)
            {
                // Visible mode repeats the caption layout used by Export for an empty grid,
                // shifted right by level, with detail captions starting at column
                // lstFieldVisible.Count.
                for (int i = 0; i < lstFieldVisible.Count; i++)
                {
                    if (!lstFieldVisible[i].IsExpandableResolved)
                    {
                        excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
                        excelWorkSheetRow.Cells[i + level].Value = lstFieldVisible[i].Label.ToString();
                        excelWorkSheetRow.Worksheet.Columns[i + level].Width = Convert.ToInt32(Math.Floor(lstFieldVisible[i].CellWidthResolved)) * 35;
                    }
                }

                int j1 = 0;
                for (int j = lstFieldVisible.Count; j1 < lstFieldVisible2.Count; j++)
                {
                    if (!lstFieldVisible2[j1].IsExpandableResolved)
                    {
                        excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, j);
                        excelWorkSheetRow.Cells[j + level].Value = lstFieldVisible2[j1].Label.ToString();
                        excelWorkSheetRow.Worksheet.Columns[j + level].Width = Convert.ToInt32(Math.Floor(lstFieldVisible2[j1].CellWidthResolved)) * 35;
                    }
                    j1++;
                }
            }
            else
            {
                // Show-all mode takes captions from the column names of the master row's
                // DataTable, in table order.
                DataRecord dataRecord = record as DataRecord; 
                DataRowView dataRowView = dataRecord.DataItem as DataRowView;
                for (int i = 0; i < dataRowView.DataView.Table.Columns.Count; i++)
                {
                    excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
                    excelWorkSheetRow.Cells[i + level].Value = dataRowView.DataView.Table.Columns[i].ColumnName.ToString();
                }

                // Detail captions follow the last master column only when a detail record exists;
                // visible mode writes them from lstFieldVisible2 either way.
                if (record2 != null)
                {
                    DataRecord dataRecord2 = record2 as DataRecord;
                    DataRowView dataRowView2 = dataRecord2.DataItem as DataRowView;
                    int j1 = 0;
                    for (int j = dataRowView.DataView.Table.Columns.Count; j1 < dataRowView2.DataView.Table.Columns.Count ; j++)
                    {
                        excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, j);
                        excelWorkSheetRow.Cells[j + level].Value = dataRowView2.DataView.Table.Columns[j1].ColumnName.ToString();
                        j1++;
                    }
                }
            }

            // The header occupies exactly one row; the counter moves past it so data starts below.
            excelWorksheetCounter = excelWorksheetCounter + 1;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Formats a header cell
        /// </summary>
        private WorksheetRow FormatHeaderCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {

            // Header cells get a solid light-gray fill; the row is returned so callers can
            // reassign it in one statement.
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = Color.LightGray;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid; 
            return excelWorkSheetRow;
        }
        /// <summary>
        /// Formats a summary cell
        /// </summary>
        private WorksheetRow FormatSummaryCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            // Summary cells are only bolded; values and alignment are set by the caller.
            excelWorkSheetRow.Cells[i + level].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Create row in excel work sheet for a single grid data record
        /// </summary>
        /// <param name="record">grid record to be exported to excel worksheet </param>
        /// <param name="records2">detail records related to the grid record</param>
        /// <param name="sRelationKey">relation columns separated by ';'</param>
        /// <param name="isShowAll">export all data columns instead of the visible fields</param>
        /// <returns> a worksheet row that represent the record </returns>
        private WorksheetRow MakeWorkSheetRow(Record record, RecordCollectionBase records2, string sRelationKey, bool isShowAll)
        {
            // The level shifts every cell of this record right by its grouping depth.
            int level = GetHierarchichalLevel(record);
            DataRecord dataRecord = record as DataRecord;
            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            // Skips a row that already holds master values, so nothing written earlier is
            // overwritten.
            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                excelWorksheetCounter++;
                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            }

            // Only nested records get an outline level and are hidden under a collapsed parent;
            // top-level rows keep the sheet defaults.
            if (record != null && level > 0)
            {
                excelWorkSheetRow.Hidden = (!record.ParentDataRecord.IsExpanded);
                excelWorkSheetRow.OutlineLevel = level;
            }


            // Only records whose exact type is DataRecord are written; any other record still
            // consumes a row through the final counter increment.
            if (record.GetType() == typeof(DataRecord) && dataRecord != null)
            {
                DataRowView dataRowView = dataRecord.DataItem as DataRowView;
                // Show-all copies every column of the bound DataRowView in table order, starting
                // at column level.
                if (isShowAll)
                {
                    for (int i = 0; i < dataRowView.DataView.Table.Columns.Count; i++)
                    {
                        excelWorkSheetRow.Cells[i + level].Value = dataRowView[dataRowView.DataView.Table.Columns[i].ColumnName];
                    }
                }
                else
                {
                    for (int i = 0; i < lstFieldVisible.Count; i++)
                    {
                        // Cells are looked up by the field's Index in the record; expandable
                        // fields leave their column blank but keep its position.
                        if (!dataRecord.Cells[lstFieldVisible[i].Index].Field.IsExpandableResolved)
                        {
                            
                                // String values are trimmed; other types are stored unchanged so
                                // Excel keeps numbers and dates typed.
                                if (dataRecord.Cells[lstFieldVisible[i].Index].Field.DataType.Equals(typeof(string)))
                                    excelWorkSheetRow.Cells[i + level].Value = dataRecord.Cells[lstFieldVisible[i].Index].Value.ToString().Trim();
                                else
                            excelWorkSheetRow.Cells[i + level].Value = dataRecord.Cells[lstFieldVisible[i].Index].Value;

                            // Date editor fields use the current thread culture's short date
                            // pattern; otherwise the tag decides alignment or numeric format as in
                            // the summary row.
                            if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("DateTextBox"))
                                excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                            else if (lstFieldVisible[i].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[i].Tag.ToString()))
                            {
                                String sTag = lstFieldVisible[i].Tag.ToString();
                                if (sTag.Equals("HL"))
                                    excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                else if (sTag.Equals("HC"))
                                    excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                else if (sTag.Equals("HR"))
                                    excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                else if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                    excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = sTag.Substring(sTag.IndexOf("{0:") + 3, sTag.Length - sTag.IndexOf("{0:") - 3 - 1);
                            }
                        }
                    }
                }

                // Builds a DataTable.Select filter matching each relation column to this record's
                // value, with single quotes doubled. For keys 'Id;Code' with values 5 and X'Y the
                // filter is " 1=1  AND Id = '5' AND Code = 'X''Y'".
                string RelKey = " 1=1 ";
                foreach (string s in sRelationKey.Split(';'))
                {
                    if ((record as DataRecord).DataItem != null)
                    RelKey += string.Format(" AND {0} = '{1}'", s, ((record as DataRecord).DataItem as DataRowView)[s].ToString().Replace("'", "''"));
                }
                DataRow[] dr;
                // Rows are selected from the DataTable behind the detail grid's DataView, so that
                // view's own row filter and sort do not apply.
                dr = (records2.DataPresenter.DataSource as DataView).Table.Select(RelKey);
                if (dr != null)
                {
                    
                    // Each matching detail row gets its own sheet row: the first shares the master
                    // row, and later ones sit on following rows with the master columns left
                    // blank.
                    for (int t = 0; t < dr.Length; t++)
                    {
                        if (!isShowAll)
                        {    
                            // Detail columns start right after the master fields, and index
                            // advances for every detail field so the columns line up with the
                            // header captions.
                            int index = lstFieldVisible.Count;
                            for (int i = 0; i < lstFieldVisible2.Count; i++)
                            {
                                // Expandability is checked on the detail grid's field of the same
                                // name.
                                if (!records2.DataPresenter.FieldLayouts[0].Fields[lstFieldVisible2[i].Name].IsExpandableResolved)
                                {

                                        if (dr[t].Table.Columns[lstFieldVisible2[i].Name].DataType.Equals(typeof(string)))
                                            excelWorkSheetRow.Cells[index + level].Value = dr[t][lstFieldVisible2[i].Name].ToString().Trim();
                                        else
                                        excelWorkSheetRow.Cells[index + level].Value = dr[t][lstFieldVisible2[i].Name];
                                    
                                        if (lstFieldVisible2[i].Settings.EditorStyle != null && lstFieldVisible2[i].Settings.EditorStyle.TargetType.Name.Equals("DateTextBox"))
                                        excelWorkSheetRow.Cells[index + level].CellFormat.FormatString = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                                    else if (lstFieldVisible2[i].Tag != null && !string.IsNullOrEmpty(lstFieldVisible2[i].Tag.ToString()))
                                    {
                                        String sTag = lstFieldVisible2[i].Tag.ToString();
                                        if (sTag.Equals("HL"))
                                            excelWorkSheetRow.Cells[index + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                        else if (sTag.Equals("HC"))
                                            excelWorkSheetRow.Cells[index + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                        else if (sTag.Equals("HR"))
                                            excelWorkSheetRow.Cells[index + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                        else if (lstFieldVisible2[i].Settings.EditorStyle != null && lstFieldVisible2[i].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                            excelWorkSheetRow.Cells[index + level].CellFormat.FormatString = sTag.Substring(sTag.IndexOf("{0:") + 3, sTag.Length - sTag.IndexOf("{0:") - 3 - 1);
                                    }
                                }
                                index++;
                            }
                        }
                        else
                        {
                            // Show-all places all detail table columns after the master table's
                            // columns, in table order.
                            int index = dataRowView.DataView.Table.Columns.Count;
                            for (int i = 0; i < (records2.DataPresenter.DataSource as DataView).Table.Columns.Count; i++)
                            {
                                excelWorkSheetRow.Cells[index + level].Value = dr[t][i];
                                index++;
                            }
                        }

                        // A new row is opened only between detail rows, so the last detail row
                        // stays on the current counter until the final increment.
                        if (t < dr.Length - 1)
                        {
                            excelWorksheetCounter = excelWorksheetCounter + 1;
                            excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
                            // The check looks only at master columns, which are blank on fresh
                            // rows, so it advances only past rows that already hold master values.
                            if (!CheckEmptyRow(excelWorkSheetRow))
                            {
                                excelWorksheetCounter++;
                                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
                            }
                        }
                    }
                }
            }


            // Moves past the last row written for this record, whether that was the master row
            // alone or its last detail row.
            excelWorksheetCounter = excelWorksheetCounter + 1;
            return excelWorkSheetRow;
        }


        /// <summary>
        /// Formats a row that contains group by records
        /// </summary>
        private WorksheetRow FormatGroupByRecordCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            // Group-by cells get a thin black bottom border, a light-blue left border color and a
            // solid light-blue fill.
            excelWorkSheetRow.Cells[i + level].CellFormat.BottomBorderColor = Color.Black;
            excelWorkSheetRow.Cells[i + level].CellFormat.LeftBorderColor = Color.LightBlue;
            excelWorkSheetRow.Cells[i + level].CellFormat.BottomBorderStyle = CellBorderLineStyle.Thin;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = Color.LightBlue;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;
            return excelWorkSheetRow;
        }
        /// <summary>
        /// Return level in the hierarchichal (grouped by records) grid
        /// </summary>
        private int GetHierarchichalLevel(Record record)
        {
            // Counts ancestors, adding one per step up, and follows ParentRecord when it is a
            // GroupByRecord and ParentDataRecord otherwise. A top-level record returns 0; a data
            // record under one top-level group-by record returns 1.
            int level = 0;

            while ((record.ParentDataRecord != null) || (record.ParentRecord != null))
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
