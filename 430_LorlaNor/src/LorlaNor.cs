/*
 * Exports a master XamDataGrid and a related detail grid to one Excel worksheet using the
 * Infragistics Excel library, then opens the saved file. It also defines two view models for a
 * list of accounts with a check-all box. Export first calls a method in an external assembly,
 * loaded by ProcessA through reflection, and stops if that call returns anything. Otherwise it
 * collects the visible fields of both grids and passes the master records to
 * ExportXamDataGridRecords, which writes a header row, one or more rows per master record, and a
 * summary row. These writers share the workbook, the field lists and excelWorksheetCounter as a
 * row cursor, so they work only after Export has set them up, and each one moves the cursor on for
 * the next. CommunityViewModel listens to each AccountViewModel's IsChecked to keep a three-state
 * aggregate up to date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using Infragistics.Windows.Editors;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Data;
using System.Windows.Media;
using System.Threading;
using System.Diagnostics;
using System.Data.Common;
using System.IO;
using System.Reflection;

using System.Collections;
using Microsoft.Win32;
using System.Windows.Threading;

using System.Diagnostics.CodeAnalysis;

using System.Reflection.Emit;
using Infragistics.Windows.Helpers;


using Infragistics.Excel;
using System.Windows.Markup;
using SmErrorLib;
namespace LorlaNor
{
    /// <summary>
    /// Holds the workbook, the worksheet and the row cursor for one Export call. Every private
    /// writer reads and advances excelWorksheetCounter and reads the two field lists, so none of
    /// them can run before Export has created the workbook and filled those lists.
    /// </summary>
    public class GridViewExporter2
    {
        /// <summary>
        /// Created anew on each Export call: file names ending in .xlsx get the Excel2007 format,
        /// and any other name gets the library's default format.
        /// </summary>
        public Workbook excelWorkbook;
        public Worksheet excelWorksheet;
        /// <summary>
        /// Zero-based index of the worksheet row the next writer targets. Writers skip that row if
        /// CheckEmptyRow finds content in it and advance past it after writing, so rows are
        /// appended downward in the order the writers are called.
        /// </summary>
        public int excelWorksheetCounter;
        /// <summary>
        /// Visible fields of the master grid's first field layout, in layout order. Their positions
        /// give the first block of sheet columns and set how many cells CheckEmptyRow inspects.
        /// </summary>
        List<Field> lstFieldVisible;
        /// <summary>
        /// Visible fields of the detail grid's first field layout. Their columns start right after
        /// the master block, at position lstFieldVisible.Count.
        /// </summary>
        List<Field> lstFieldVisible2;
        /// <summary>
        /// Deepest outline level any summary row has used so far in this export; -1 means none yet.
        /// Export resets it.
        /// </summary>
        int levelGroup = -1;
        public GridViewExporter2()
        {

        }
        /// <summary>
        /// Runs one export in order: permission call, workbook setup, a header for an empty master
        /// grid, the record walk, then save and open. sRelationKey lists the column names,
        /// separated by semicolons, that link a master row to its detail rows. isShowAll switches
        /// from visible fields and unfiltered records to every table column and every record.
        /// </summary>
        public void Export(XamDataGrid xamDataGrid, XamDataGrid xamDataGrid2, string sRelationKey, string FileName, bool isShowAll)
        {

            // The permission call looks in the startup path for an assembly named by
            // Var_CompanyID, a class named by Var_ClientCode and a method named by
            // Var_UnHideOptions, and passes the current menu id as the only argument.
            string Var_Path = JalroTra.StartupBase.SysObj.M_StartUp_Path;
            string Var_CompanyID = "WELTALOR";
            //export permission business
            string Var_ClientCode = "WELTALOR";
            string Var_UnHideOptions = "ExportPermission";
            object[] item1 = {
                                                JalroTra.StartupBase.Menu_Id
                                                };

            object objResult = ProcessA(Var_Path, Var_CompanyID, Var_ClientCode, Var_UnHideOptions, item1);
            // A non-null result stops the export before any workbook is created. A missing
            // assembly, a failed lookup, a thrown exception or a void method all give null, and
            // then the export goes ahead.
            if (objResult != null)
            {
                return;
            }

            try
            {

                #region Create workbook and retreive visible fiels

                // Only fields whose Visibility is Visible are exported, and only from
                // FieldLayouts[0] of each grid.
                lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == System.Windows.Visibility.Visible).ToList();
                lstFieldVisible2 = xamDataGrid2.FieldLayouts[0].Fields.Where(b => b.Visibility == System.Windows.Visibility.Visible).ToList();
                // Resetting the shared state lets a second Export on the same instance start at
                // row 0 with no outline level recorded.
                excelWorksheetCounter = 0;
                levelGroup = -1;
                
                if (FileName.EndsWith(".xlsx"))
                    excelWorkbook = new Workbook(WorkbookFormat.Excel2007);
                else
                    excelWorkbook = new Workbook();
                    
                excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");


                // The record walk writes a header only when it reaches a record with index 0, so
                // an empty master grid gets its header here, on row 0. The cursor is not advanced;
                // the later summary step finds this row filled and moves below it.
                if (xamDataGrid.Records.Count == 0)
                {
                    WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
                    for (int i = 0; i < lstFieldVisible.Count; i++)
                    {
                 
                        if (!lstFieldVisible[i].IsExpandableResolved)
                        {
                            excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, 0, i);
                            excelWorkSheetRow.Cells[i].Value = lstFieldVisible[i].Label.ToString();
                            // Width example: a resolved width of 100.7 floors to 100 and is stored
                            // as 3500.
                            excelWorkSheetRow.Worksheet.Columns[i].Width = (Convert.ToInt32(Math.Floor(lstFieldVisible[i].CellWidthResolved))) * 35;

                        }
                    }
                    int level = 0;
                    // Detail columns continue after the master ones: with 4 visible master fields,
                    // the first detail field goes to column 4. An expandable field leaves its
                    // column blank but still takes up a position.
                    for (int i = 0, k = lstFieldVisible.Count; i < lstFieldVisible2.Count; i++, k++)
                    {
                        if (!lstFieldVisible2[i].IsExpandableResolved)
                        {
                            excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, k);
                            excelWorkSheetRow.Cells[k + level].Value = lstFieldVisible2[i].Label.ToString();
                            excelWorkSheetRow.Worksheet.Columns[k + level].Width = (Convert.ToInt32(Math.Floor(lstFieldVisible2[i].CellWidthResolved))) * 35;
                        }
                    }
                }
                #endregion Create workbook and retreive visible fiels

                #region Export Data Grid Data Records
                // Writes the header, the rows for each master record and its details, and a
                // closing summary row.
                ExportXamDataGridRecords(xamDataGrid.Records, xamDataGrid2.Records, sRelationKey, isShowAll);
                #endregion Export Data Grid Data Records

                #region Save the file
                // Any exception while building or saving goes to ErrorLog.CatchMessage and is not
                // rethrown; in that case the file is not opened.
                excelWorkbook.Save(FileName);
                if (System.IO.File.Exists(FileName))
                {
                    // Opens the saved file with the program associated with its extension.
                    Process.Start(FileName);

                }
                #endregion Save the file
                excelWorksheetCounter = 0;
            }
            catch (Exception ex)
            {

                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Loads path\assembyName.dll, gets the type assembyName.className, creates it with its
        /// parameterless constructor and calls methodName on it. It returns the method's return
        /// value. It returns null when the assembly file does not exist (after appending a line to
        /// assembly_log.txt in the same folder), when any step throws, or when the method returns
        /// null or void.
        /// </summary>
        public static object ProcessA(string path, string assembyName, string className, string methodName, object[] parameters)
        {
            object result = null;
            MethodInfo methodinfo = null;
            ConstructorInfo constructorinfo = null;
            Type type = null;
            object objClass = null;
            Type[] ParameterTypes;
            int i = 0;
            try
            {
                if (!File.Exists(path + "\\" + assembyName + ".dll"))
                {
                    using (StreamWriter writer = new StreamWriter(path + "\\assembly_log.txt", true))
                    {
                        writer.WriteLine(DateTime.Now + assembyName + ".dll is not exist.");
                    }
                    return null;
                }
                type = Assembly.LoadFrom(path + "\\" + assembyName + ".dll")
                .GetType(assembyName + "." + className);

                // GetUpperBound(0) + 1 is the number of arguments. An empty array gives an empty
                // type array, which matches a parameterless overload.
                ParameterTypes = new Type[parameters.GetUpperBound(0) + 1];
                // parameters not to be null
                foreach (object objtype in parameters)
                {
                    // Each argument's runtime type is used for the overload lookup, so the match
                    // is exact. A null argument leaves its slot null, GetMethod then throws, and
                    // the catch turns that into a null result.
                    if (objtype != null)
                    {
                        ParameterTypes[i] = objtype.GetType();
                    }
                    i++;
                }

                //Create object of the component
                methodinfo = type.GetMethod(methodName, ParameterTypes);
                // A type that is not found, or that has no public parameterless constructor, leads
                // to an exception here or at the next line, and that also ends in null.
                constructorinfo = type.GetConstructor(Type.EmptyTypes);
                objClass = constructorinfo.Invoke(null);
                result = methodinfo.Invoke(objClass, parameters);
            }
            catch (Exception)
            {
            }
            finally
            {
                methodinfo = null;
                constructorinfo = null;
                objClass = null;
                type = null;
                ParameterTypes = null;

            }
            return result;
        }

        /// <summary>
        /// Walks the given collection once, writing rows in collection order, and finishes with the
        /// collection's summary row.
        /// </summary>
        private void ExportXamDataGridRecords(RecordCollectionBase records, RecordCollectionBase records2, string sRelationKey, bool isShowAll)
        {
            foreach (Record objRecord in records)
            {
                // The header is written when the walk reaches the data record with index 0, before
                // the filter check, so it appears even if that record is filtered out. The detail
                // grid's first record is used only for column names in the isShowAll header.
                if ((objRecord as Infragistics.Windows.DataPresenter.DataRecord) != null && objRecord.Index == 0)
                {
                    if (records2.Count > 0)
                        MakeWorkSheetHeaderRow(objRecord, records2[0], isShowAll);
                    else
                        MakeWorkSheetHeaderRow(objRecord,null, isShowAll);
                }

                // When isShowAll is false, data records the grid has filtered out are skipped.
                // Other record kinds, and every record when isShowAll is true, are written.
                if ((objRecord as Infragistics.Windows.DataPresenter.DataRecord) != null && isShowAll == false && ((Infragistics.Windows.DataPresenter.DataRecord)objRecord).IsFilteredOut == true)
                    continue;

                MakeWorkSheetRow(objRecord, records2, sRelationKey, isShowAll);
            }

            MakeWorkSheetSummaryRow(records, isShowAll);
        }

        /// <summary>
        /// Treats a row as empty when the first lstFieldVisible.Count cells are all null. Cells
        /// further right, such as detail columns or cells shifted by an outline level, do not
        /// count. Writers use this so they do not write over a row another step has already filled.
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
            // The level comes from the depth of the last record; an empty collection stays at
            // level 0.
            int level = 0;
            if (records.Count > 0)
                level = GetHierarchichalLevel(records[records.Count - 1]);

            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

            // Summaries of a grouped collection sit one level deeper than the group records
            // themselves.
            if (records.GetType() == typeof(GroupByRecordCollection))
                level++;

            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                excelWorksheetCounter++;
                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            }

            // The row is hidden when the collection belongs to a collapsed parent, matching the
            // grid's expansion state.
            if (records.SummaryResults.Records.ParentRecord != null)
                excelWorkSheetRow.Hidden = !records.SummaryResults.Records.ParentRecord.IsExpanded;

            // OutlineLevel uses the raw level, but the column offset is raised to the deepest
            // level seen so far. With levelGroup 2 and level 1, the outline level is 1 while the
            // values shift right by 2 columns.
            excelWorkSheetRow.OutlineLevel = level;
            if (levelGroup < level)
                levelGroup = level;
            else if (levelGroup > level)
                level = levelGroup;

            for (int i = 0; i < records.SummaryResults.Count; i++)
            {
                if (records.SummaryResults[i].SourceField != null)
                {
                    if (isShowAll == false)
                    {
                        for (int j = 0; j < lstFieldVisible.Count; j++)
                        {
                            if (!lstFieldVisible[j].IsExpandableResolved)
                                if (lstFieldVisible[j].Name.Equals(records.SummaryResults[i].SourceField.Name))
                                {
                                    excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, level, j);
                                    // The raw value is kept, so Excel sees a number or a date,
                                    // only when the summary's StringFormat is wrapped in braces,
                                    // such as {0:N2}. Otherwise the grid's formatted DisplayText
                                    // string is written.
                                    excelWorkSheetRow.Cells[j + level].Value = (records.SummaryResults[i].Value != null && records.SummaryResults[i].SummaryDefinition.StringFormat.StartsWith("{") && records.SummaryResults[i].SummaryDefinition.StringFormat.EndsWith("}") )? records.SummaryResults[i].Value: records.SummaryResults[i].DisplayText;
                                    // The field's Tag carries layout hints: HL, HC and HR set the
                                    // alignment. For a numeric editor, any other tag is read as a
                                    // composite format, and its {0:...} part becomes the cell
                                    // format.
                                    if (lstFieldVisible[j].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[j].Tag.ToString()))
                                    {
                                        string sTag = lstFieldVisible[j].Tag.ToString();
                                        if (sTag.Equals("HL"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                        }
                                        else if (sTag.Equals("HC"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                        }
                                        else if (sTag.Equals("HR"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                        }
                                        else if (lstFieldVisible[j].Settings.EditorStyle != null && lstFieldVisible[j].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                        {
                                            // Example: the tag {0:#,##0.00} has IndexOf 0, so the
                                            // substring starts at 3 and is 12 - 0 - 3 - 1 = 8
                                            // characters long, giving #,##0.00 without the closing
                                            // brace.
                                            excelWorkSheetRow.Cells[j + level].CellFormat.FormatString = sTag.Substring(sTag.IndexOf("{0:") + 3, (sTag.Length - sTag.IndexOf("{0:")) - 3 - 1);
                                        }
                                    }
                                    // Only the first visible field with the summary's name
                                    // receives it.
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // With isShowAll, the column index is the column's position in the data
                        // source table, matching the full-column layout written by the header and
                        // row writers.
                        var dv = records.DataPresenter.DataSource as DataView;
                        for (int j = 0; j < dv.Table.Columns.Count; j++)
                        {
                            if (dv.Table.Columns[j].ColumnName.Equals(records.SummaryResults[i].SourceField.Name))
                            {
                                excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, level, j);
                                excelWorkSheetRow.Cells[j + level].Value = (records.SummaryResults[i].Value != null && records.SummaryResults[i].SummaryDefinition.StringFormat.StartsWith("{") && records.SummaryResults[i].SummaryDefinition.StringFormat.EndsWith("}")) ? records.SummaryResults[i].Value : records.SummaryResults[i].DisplayText;
                                IEnumerable<Field> lstFiledVisible = lstFieldVisible.Where(p => p.Name == dv.Table.Columns[j].ColumnName);
                                // Tag formatting applies only when exactly one visible field has
                                // this column's name.
                                if (lstFiledVisible.Count() == 1)
                                {
                                    Field fieldVisible = lstFiledVisible.First();
                                    if (fieldVisible.Tag != null && !string.IsNullOrEmpty(fieldVisible.Tag.ToString()))
                                    {
                                        string sTag = fieldVisible.Tag.ToString();
                                        if (sTag.Equals("HL"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                        }
                                        else if (sTag.Equals("HC"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                        }
                                        else if (sTag.Equals("HR"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                        }
                                        else if (fieldVisible.Settings.EditorStyle != null && fieldVisible.Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.FormatString = sTag.Substring(sTag.IndexOf("{0:") + 3, (sTag.Length - sTag.IndexOf("{0:")) - 3 - 1);
                                           

                                            // The text between the first and last $ in the cell's
                                            // string form is used as the column letters; if that
                                            // string is $C$10, s is C. Row Index is zero-based, so
                                            // a summary row at index 9 gets =SUM(C1:C9), which
                                            // covers the sheet rows above it. The formula takes
                                            // the place of the value written above.
                                            string sNameCell = excelWorkSheetRow.Cells[j + level].ToString();
                                            string s="";
                                            sNameCell = sNameCell.Substring(sNameCell.IndexOf('$') + 1, sNameCell.LastIndexOf('$') - (sNameCell.IndexOf('$') + 1));
                                            s = sNameCell;
                                            excelWorkSheetRow.Cells[j + level].ApplyFormula("=SUM(" + s + "1" + ":" + s + excelWorkSheetRow.Index + ")");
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

        private WorksheetRow MakeWorkSheetHeaderRow(Record record, Record record2, bool isShowAll)
        {
            // The level sets both the column offset and the outline level of the header.
            int level = GetHierarchichalLevel(record);
            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

            excelWorksheet.DisplayOptions.PanesAreFrozen = true;
            // Freezes the header row plus one row per level; for example, level 1 freezes two
            // rows.
            excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenRows = 1 + level;
            excelWorkSheetRow.OutlineLevel = level;
            // Top-level headers are always shown; nested headers follow the expansion state of the
            // parent data record.
            if (level == 0)
                excelWorkSheetRow.Hidden = false;
            else
                excelWorkSheetRow.Hidden = !record.ParentDataRecord.IsExpanded;

            // Without isShowAll, the headers are the labels of the visible fields, master first
            // and then detail. With isShowAll, they are every column name of the underlying
            // tables, in table order.
            if (isShowAll == false)
            {
                for (int i = 0; i < lstFieldVisible.Count; i++)
                {
                    if (!lstFieldVisible[i].IsExpandableResolved)
                    {
                        excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
                        excelWorkSheetRow.Cells[i + level].Value = lstFieldVisible[i].Label.ToString();
                        excelWorkSheetRow.Worksheet.Columns[i + level].Width = (Convert.ToInt32(Math.Floor(lstFieldVisible[i].CellWidthResolved))) * 35;
                    }
                }

                for (int i = 0, k = lstFieldVisible.Count; i < lstFieldVisible2.Count; i++, k++)
                {
                    if (!lstFieldVisible2[i].IsExpandableResolved)
                    {
                        excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, k);
                        excelWorkSheetRow.Cells[k + level].Value = lstFieldVisible2[i].Label.ToString();
                        excelWorkSheetRow.Worksheet.Columns[k + level].Width = (Convert.ToInt32(Math.Floor(lstFieldVisible2[i].CellWidthResolved))) * 35;
                    }
                }
            }
            else
            {
                // The record's DataItem is used as a DataRowView, and the column names come from
                // its DataView's table.
                DataRecord dataRecord = record as DataRecord;
                DataRowView dataRowView = dataRecord.DataItem as DataRowView;

                for (int i = 0; i < dataRowView.DataView.Table.Columns.Count; i++)
                {
                    excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
                    excelWorkSheetRow.Cells[i + level].Value = dataRowView.DataView.Table.Columns[i].ColumnName.ToString();
                }

                // record2 is null when the detail grid has no records; then only the master
                // columns get labels.
                if (record2 != null)
                {
                    DataRecord dataRecord2 = record2 as DataRecord;
                    DataRowView dataRowView2 = dataRecord2.DataItem as DataRowView;

                    for (int i = 0, k = dataRowView.DataView.Table.Columns.Count; i < dataRowView2.DataView.Table.Columns.Count; i++, k++)
                    {
                        excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, k);
                        excelWorkSheetRow.Cells[k + level].Value = dataRowView2.DataView.Table.Columns[i].ColumnName.ToString();
                    }
                }
            }
            // Advances the cursor so the first data row goes under the header.
            excelWorksheetCounter++;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Fills the cell at i + level with solid light gray and returns the same row, so callers
        /// can reassign it.
        /// </summary>
        private WorksheetRow FormatHeaderCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = System.Drawing.Color.LightGray;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Makes the cell at i + level bold; used for summary values.
        /// </summary>
        private WorksheetRow FormatSummaryCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
            return excelWorkSheetRow;
        }
        /// <summary>
        /// Writes one master record and its matching detail rows. Each matching detail row gets its
        /// own sheet row, with the master values repeated on the left. A master with no match still
        /// gets one row, with the detail columns left blank.
        /// </summary>
        private WorksheetRow MakeWorkSheetRow(Record record, RecordCollectionBase records2, string sRelationKey, bool isShowAll)
        {
            int level = GetHierarchichalLevel(record);
            DataRecord dataRecord = record as DataRecord;
            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                excelWorksheetCounter++;
                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            }
            // Nested records get an outline level and are hidden under a collapsed parent;
            // top-level rows keep the defaults.
            if (record != null && level > 0)
            {

                excelWorkSheetRow.Hidden = !record.ParentDataRecord.IsExpanded;
                excelWorkSheetRow.OutlineLevel = level;
            }
            // Only records whose exact type is DataRecord get values. For other kinds, only the
            // cursor moves at the end.
            if (record.GetType() == typeof(DataRecord) && dataRecord != null)
            {
                // Builds a DataTable.Select filter from the key names, each compared as a quoted
                // string with single quotes doubled. Keys A;B with values 5 and O'Neil give 1=1
                // AND A = '5' AND B = 'O''Neil'. Each key name must exist in both tables.
                string query = " 1=1 ";
                string[] sRelationKses = sRelationKey.Split(';');
                foreach (string s in sRelationKses)
                {
                    if ((record as DataRecord).DataItem == null)
                        continue;

                    query += string.Format(" AND {0} = '{1}'", s, ((record as DataRecord).DataItem as DataRowView)[s].ToString().Replace("'", "''"));
                }

                // Detail rows are selected from the detail grid's whole source table, so the
                // detail grid's own filtering does not change which rows appear.
                DataRow[] rows = (records2.DataPresenter.DataSource as DataView).Table.Select(query);
                // Runs at least once, so a master record with no detail rows is still written.
                for (int i = 0; i < Math.Max(rows.Length, 1); i++)
                {
                    if (isShowAll == false)
                    {
                        for (int j = 0; j < lstFieldVisible.Count; j++)
                        {
                            // Values are read by each visible field's Index in the record's Cells,
                            // so the master field list must come from the same layout as the
                            // record.
                            if (!dataRecord.Cells[lstFieldVisible[j].Index].Field.IsExpandableResolved)
                            {
                                // String values are trimmed; other types are stored unchanged, so
                                // Excel keeps numbers and dates.
                                if (dataRecord.Cells[lstFieldVisible[j].Index].Field.DataType.Equals(typeof(string)))
                                    excelWorkSheetRow.Cells[j + level].Value = dataRecord.Cells[lstFieldVisible[j].Index].Value.ToString().Trim();
                                else
                                    excelWorkSheetRow.Cells[j + level].Value = dataRecord.Cells[lstFieldVisible[j].Index].Value;

                                // Date-editor fields get the current thread culture's short date
                                // pattern, and their Tag hints are then not applied.
                                if (lstFieldVisible[j].Settings.EditorStyle != null && lstFieldVisible[j].Settings.EditorStyle.TargetType.Name.Equals("DateTextBox"))
                                    excelWorkSheetRow.Cells[j + level].CellFormat.FormatString = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                                else if (lstFieldVisible[j].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[j].Tag.ToString()))
                                {
                                    string sTag = lstFieldVisible[j].Tag.ToString();
                                    if (sTag.Equals("HL"))
                                    {
                                        excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                    }
                                    else if (sTag.Equals("HC"))
                                    {
                                        excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                    }
                                    else if (sTag.Equals("HR"))
                                    {
                                        excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                    }
                                    else if (lstFieldVisible[j].Settings.EditorStyle != null && lstFieldVisible[j].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                    {
                                        excelWorkSheetRow.Cells[j + level].CellFormat.FormatString = sTag.Substring(sTag.IndexOf("{0:") + 3, (sTag.Length - sTag.IndexOf("{0:")) - 3 - 1);
                                    }
                                }
                            }
                        }
                        // Detail cells are filled only while i is within the matched rows,
                        // starting at column lstFieldVisible.Count. Each detail field is checked
                        // against the detail grid's layout by name.
                        for (int j = lstFieldVisible.Count, k = 0; i < rows.Length && k < lstFieldVisible2.Count; j++, k++)
                        {
                            if (!records2.DataPresenter.FieldLayouts[0].Fields[lstFieldVisible2[k].Name].IsExpandableResolved)
                            {
                                if (rows[i].Table.Columns[lstFieldVisible2[k].Name].DataType.Equals(typeof(string)))
                                    excelWorkSheetRow.Cells[j + level].Value = rows[i][lstFieldVisible2[k].Name].ToString().Trim();
                                else
                                    excelWorkSheetRow.Cells[j + level].Value = rows[i][lstFieldVisible2[k].Name];

                                if (lstFieldVisible2[k].Settings.EditorStyle != null && lstFieldVisible2[k].Settings.EditorStyle.TargetType.Name.Equals("DateTextBox"))
                                    excelWorkSheetRow.Cells[j + level].CellFormat.FormatString = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                                else if (lstFieldVisible2[k].Tag != null && !string.IsNullOrEmpty(lstFieldVisible2[k].Tag.ToString()))
                                {
                                    string sTag = lstFieldVisible2[k].Tag.ToString();
                                    if (sTag.Equals("HL"))
                                    {
                                        excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                    }
                                    else if (sTag.Equals("HC"))
                                    {
                                        excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                    }
                                    else if (sTag.Equals("HR"))
                                    {
                                        excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                    }
                                    else if (lstFieldVisible2[k].Settings.EditorStyle != null && lstFieldVisible2[k].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                    {
                                        excelWorkSheetRow.Cells[j + level].CellFormat.FormatString = sTag.Substring(sTag.IndexOf("{0:") + 3, (sTag.Length - sTag.IndexOf("{0:")) - 3 - 1);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With isShowAll, every column of the master row's table is written,
                        // followed by every column of the detail row, by position.
                        DataRowView dataRowView = dataRecord.DataItem as DataRowView;
                        for (int j = 0; j < dataRowView.DataView.Table.Columns.Count; j++)
                        {
                            excelWorkSheetRow.Cells[j + level].Value = dataRowView[dataRowView.DataView.Table.Columns[j].ColumnName];
                        }
                        for (int j = dataRowView.DataView.Table.Columns.Count, k = 0; i < rows.Length && k < (records2.DataPresenter.DataSource as DataView).Table.Columns.Count; j++, k++)
                        {
                            excelWorkSheetRow.Cells[j + level].Value = rows[i][k];
                        }
                    }


                    // Moves to a fresh row between detail rows but not after the last one, because
                    // the final advance below handles that. A row that already has content is
                    // skipped once.
                    if (i < rows.Length - 1)
                    {
                        excelWorksheetCounter++;
                        excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

                        if (!CheckEmptyRow(excelWorkSheetRow))
                        {
                            excelWorksheetCounter++;
                            excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
                        }
                    }
                }
            }
            // Always advances one row, so the next record starts below. For a record that is not a
            // DataRecord, this leaves a blank row.
            excelWorksheetCounter++;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Gives the cell at i + level a medium black bottom border, a light blue left border and a
        /// solid light blue fill.
        /// </summary>
        private WorksheetRow FormatGroupByRecordCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.BottomBorderColor = System.Drawing.Color.Black;
            excelWorkSheetRow.Cells[i + level].CellFormat.LeftBorderColor = System.Drawing.Color.LightBlue;
            excelWorkSheetRow.Cells[i + level].CellFormat.BottomBorderStyle = CellBorderLineStyle.Medium;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = System.Drawing.Color.LightBlue;
            excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;
            return excelWorkSheetRow;
        }

        /// <summary>
        /// Counts the steps up to the top of the hierarchy. When the parent record is a
        /// GroupByRecord, it climbs to that group record; otherwise it jumps to the parent data
        /// record, so records between two data records are not counted. A top-level record gives 0;
        /// a data record inside one top-level group gives 1.
        /// </summary>
        private int GetHierarchichalLevel(Record record)
        {
            int i = 0;
            while (record.ParentDataRecord != null || record.ParentRecord != null)
            {
                if (record.ParentRecord.GetType() == typeof(GroupByRecord))
                {
                    i++;
                    record = record.ParentRecord;
                }
                else
                {
                    i++;
                    record = record.ParentDataRecord;
                }
            }
            return i;
        }




    }
    /// <summary>
    /// One entry in a checkable list of accounts. Only IsChecked raises PropertyChanged; the five
    /// string properties just store values, so bindings to them do not refresh when they change.
    /// </summary>
    public class AccountViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable so the value can also be indeterminate; starts as false.
        /// </summary>
        bool? _isChecked = false;
        string tkss;

        public string tk
        {
            get { return tkss; }
            set
            {
                tkss = value;
            }
        }
        string tk_tmps;

        public string tk_tmp
        {
            get { return tk_tmps; }
            set
            {
                tk_tmps = value;
            }
        }
        string tk_mes;

        public string tk_me
        {
            get { return tk_mes; }
            set { tk_mes = value; }
        }

        string ten_tks;

        public string ten_tk
        {
            get { return ten_tks; }
            set
            {
                ten_tks = value;
            }
        }
        string ten_tk2s;

        public string ten_tk2
        {
            get { return ten_tk2s; }
            set
            {
                ten_tk2s = value;
            }
        }
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Assigning the current value raises nothing, so CommunityViewModel does not
                // re-evaluate its aggregate for sets that change nothing.
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
    /// <summary>
    /// Wraps a list of accounts and exposes a three-state check-all value computed over them.
    /// </summary>
    public class CommunityViewModel : INotifyPropertyChanged
    {
        List<AccountViewModel> _Accounts;

        public CommunityViewModel(List<AccountViewModel> accounts)
        {
            Accounts = accounts;

            // Each account passed to the constructor is subscribed, so any IsChecked change raises
            // AllAccountsAreChecked again. The items of a list assigned later through Accounts are
            // not subscribed here.
            foreach (AccountViewModel account in accounts)
                account.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "IsChecked")
                        OnPropertyChanged("AllAccountsAreChecked");
                };
        }


        public List<AccountViewModel> Accounts
        {
            get
            {
                return _Accounts;
            }
            set
            {
                // Assigning the same list instance again raises nothing.
                if (value == _Accounts) return;
                _Accounts = value;
                OnPropertyChanged("Accounts");
            }
        }

        public bool? AllAccountsAreChecked
        {
            get
            {
                // Returns the shared IsChecked value when every account has the same one, and null
                // as soon as two differ or when the list is empty. [true, true, false] gives null
                // at index 2; [false, false] gives false.
                bool? val = default(bool?);
                for (int i = 0; i < Accounts.Count; i++)
                {
                    if (i == 0)
                    {
                        val = Accounts[0].IsChecked;
                    }
                    else
                    {
                        if (val != Accounts[i].IsChecked)
                        {
                            val = null;
                            break;
                        }
                    }
                }

                return val;
            }
            set
            {

                // A null value, the indeterminate state, is ignored, so a check-all box that
                // cycles into that state changes no account.
                if (value == null) return;

                // Each account that actually changes raises its own IsChecked notification, which
                // raises AllAccountsAreChecked once for each changed account.
                foreach (AccountViewModel account in Accounts)
                    account.IsChecked = value.Value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
