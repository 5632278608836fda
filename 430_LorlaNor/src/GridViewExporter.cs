/*
 * Writes the records of an Infragistics XamDataGrid into an Infragistics Excel workbook, and
 * separately saves a rendered WPF element as a picture inside a workbook. Each grid export resets
 * the shared fields (workbook, worksheet, row counter, visible-field list, levelGroup) and then
 * calls ExportXamDataGridRecords. That method walks the record tree recursively and calls the
 * header, data-row and summary-row writers. All three writers write at excelWorksheetCounter, so
 * rows appear in visiting order, and nested rows are shifted right one column per nesting level.
 * ProcessA is an independent reflection helper that loads a DLL and invokes a method on a new
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Excel;
using System.IO;

using System.Collections;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Data;
namespace LorlaNor
{
	/// <summary>
	/// Keeps per-export state in instance fields, so one instance should run one export at a time;
	/// every Export overload reinitialises that state before writing.
	/// </summary>
	public class GridViewExporter
	{

		#region --- Members ---

		/// <summary>
		/// Replaced by each grid export and left set afterwards, so after Export returns it holds
		/// the workbook that was built last.
		/// </summary>
		public Workbook excelWorkbook;
		public Worksheet excelWorksheet;
		/// <summary>
		/// Zero-based index of the worksheet row the next writer uses. The writers advance it, and
		/// every export sets it to 0 before and after writing.
		/// </summary>
		public int excelWorksheetCounter;
		/// <summary>
		/// Visible fields of the grid's first field layout. Entry i feeds worksheet column i plus
		/// the nesting level of the row being written.
		/// </summary>
		private List<Field> lstFieldVisible;
        /// <summary>
        /// Row height option read only by the SysObject overload; -1 leaves Excel's default. It is
        /// multiplied by 21 when applied, so 2 gives 42. Other overloads reuse whatever value an
        /// earlier call on this instance left.
        /// </summary>
        private int M_HEIGHT_ROW_EX = -1;
        /// <summary>
        /// Header-row counterpart of M_HEIGHT_ROW_EX, with the same -1 meaning and the same factor
        /// of 21.
        /// </summary>
        private int M_HEIGHT_HEAD_EX = -1;
        /// <summary>
        /// Deepest summary outline level met during the current export; -1 until the first summary
        /// row is written.
        /// </summary>
        private int levelGroup = -1;

		#endregion

		#region --- Constructors ---

		public GridViewExporter()
		{
		}

		#endregion

		#region -- METHODS --
        /// <summary>
        /// The export with the module's SysObject. isOpenFile false leaves the saved file closed,
        /// for a caller that works on it further (merges two exports) and opens the result itself.
        /// </summary>
        public void Export(XamDataGrid xamDataGrid, String FileName, bool isShowAll, bool isOpenFile)
        {
            // Kept in a field because the SysObject overload decides whether to open the saved
            // file. The finally puts it back to true, so later calls open the file again even if
            // this one fails.
            openAfterSave = isOpenFile;
            try { Export(xamDataGrid, FileName, isShowAll, JalroTra.StartupBase.SysObj); }
            finally { openAfterSave = true; }
        }

        /// <summary>
        /// Read only by the SysObject overload, right after the workbook is saved.
        /// </summary>
        private bool openAfterSave = true;

        /// <summary>
        /// Exports to the named file. .xlsx is used only when the name ends with that exact
        /// lowercase extension; otherwise the default format is used. Any exception restores the
        /// sort and data source and shows a message box instead of propagating.
        /// </summary>
        public void Export(XamDataGrid xamDataGrid, String FileName, bool isShowAll, SysLib.SysObject sysObject)
		{
            // Declared before the try so the catch can restore the original view and the removed
            // sort.
            DataView dv = null;
            FieldSortDescription[] arrFSD = null;
            try
            {                
                // If an option value cannot be converted, Convert.ToInt32 throws. The catch then
                // shows the message before anything is saved.
                M_HEIGHT_ROW_EX = Convert.ToInt32(sysObject.GetOption("M_HEIGHT_ROW_EX"));
                M_HEIGHT_HEAD_EX = Convert.ToInt32(sysObject.GetOption("M_HEIGHT_HEAD_EX"));
                // Only FieldLayouts[0] is read here. Nested bands get their own field list when
                // their header row is written.
                lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                excelWorksheetCounter = 0;
                levelGroup = -1;
                // EndsWith is case-sensitive, so a name ending in ".XLSX" gets the default format.
                if (FileName.EndsWith(".xlsx"))
                    excelWorkbook = new Workbook(WorkbookFormat.Excel2007);
                else
                    excelWorkbook = new Workbook();
                excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");

                #region XamDatagrid add link

                IEnumerable<DataRecord> lstFilter = xamDataGrid.RecordManager.GetFilteredInDataRecords();
                DataRecord[] arrFilter = lstFilter.ToArray();                
                // ToTable copies the rows as the view presents them into a new table. The
                // hyperlink rewrite therefore changes the copy and not the grid's bound data.
                DataTable dtData = (xamDataGrid.DataSource as DataView).ToTable();
                dv = xamDataGrid.DataSource as DataView;

                // Both columns must exist. For each row whose trimmed link_tra_cuu is non-empty,
                // type_link is replaced by a formula string: link a and text b give
                // =HYPERLINK("a";"b"). MakeWorkSheetRow later applies that string as a formula.
                if (dtData.Columns.Contains("type_link") && dtData.Columns.Contains("link_tra_cuu"))
                {
                    for (int i = 0; i < dtData.Rows.Count; i++)
                    {
                        if (!String.IsNullOrEmpty(dtData.Rows[i]["link_tra_cuu"].ToString().Trim()))
                        {
                            string insertValue = String.Format("=HYPERLINK(\"{0}\";\"{1}\")", dtData.Rows[i]["link_tra_cuu"].ToString().Trim(), dtData.Rows[i]["type_link"].ToString().Trim());
                            dtData.Rows[i]["type_link"] = insertValue;
                        }
                    }
                    dtData.AcceptChanges();
                }
                // Rebinds the grid to the copy so its records carry the formula strings. The
                // previous view stays in dv and is rebound after saving or in the catch.
                xamDataGrid.DataSource = dtData.DefaultView;
                dtData.AcceptChanges();

                //clear sort
                if (isShowAll)
                {
                    // With isShowAll, the sort descriptions are copied out and cleared so rows
                    // come out in data-source order. They are added back after the rows are
                    // written.
                    arrFSD = new FieldSortDescription[xamDataGrid.FieldLayouts[0].SortedFields.Count];
                    xamDataGrid.FieldLayouts[0].SortedFields.CopyTo(arrFSD, 0);
                    xamDataGrid.FieldLayouts[0].SortedFields.Clear();
                }

                // With no records, only a header row is written from the top-level visible fields.
                // Otherwise the record walk writes headers, and it does so only when it meets a
                // data record with Index 0.
                if (xamDataGrid.Records.Count == 0)
                {
                    WorksheetRow currentRow = excelWorksheet.Rows[excelWorksheetCounter];
                    for (int i = 0; i < lstFieldVisible.Count; i++)
                    {
                        if (!lstFieldVisible[i].IsExpandableResolved)
                        {
                            currentRow = FormatHeaderCells(currentRow, 0, i);
                            currentRow.Cells[i].Value = (lstFieldVisible[i].Label).ToString();

                            // Freezes columns up to and including this fixed field. Each later
                            // near-edge fixed field overwrites the setting, so the rightmost one
                            // decides.
                            if (lstFieldVisible[i].FixedLocation == FixedFieldLocation.FixedToNearEdge)
                            {
                                excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenColumns = i + 1;
                            }
                            // The resolved grid width is floored and multiplied by 30; 80.6
                            // becomes 80 and then 2400.
                            currentRow.Worksheet.Columns[i].Width = (Convert.ToInt32(Math.Floor(lstFieldVisible[i].CellWidthResolved))) * 30;
                        }
                    }

                }
                ExportXamDataGridRecords(xamDataGrid.Records, isShowAll);

                //khoi phuc lai sorted
                if (isShowAll)
                {
                    // Re-adds the sort descriptions in their original order, and clears arrFSD so
                    // the catch does not add them a second time.
                    foreach (FieldSortDescription fsd in arrFSD)
                    {
                        xamDataGrid.FieldLayouts[0].SortedFields.Add(fsd);
                    }
                    arrFSD = null;
                }
                #endregion

                // Opening is done through the shell, so the file opens in whatever application is
                // associated with its extension.
                excelWorkbook.Save(FileName);
                if (openAfterSave && File.Exists(FileName))
                {
                    System.Diagnostics.Process.Start(FileName);
                }
                excelWorksheetCounter = 0;

                // Rebinds the view that was bound before the export, replacing the temporary copy.
                xamDataGrid.DataSource = dv;
            }
            catch (Exception)
            {
                // A removed sort is added back and the original view is rebound before the
                // message is shown.
                if (arrFSD != null)
                {
                    foreach (FieldSortDescription fsd in arrFSD)
                    {
                        xamDataGrid.FieldLayouts[0].SortedFields.Add(fsd);
                    }
                }
                if (dv != null)
                {
                    xamDataGrid.DataSource = dv;
                }
                // The exception details are not shown; the user gets only this fixed message with
                // code -6001.
                JalroTra.ExMessageBox.Show(-6001, "Không thể lưu tập tin!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
		}

        /// <summary>
        /// Stream export without reading options, rewriting hyperlinks or touching sorting.
        /// isShowAll is false, the default workbook format is always used, and errors go to
        /// ErrorLog.CatchMessage instead of a message box.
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
                SmErrorLib.ErrorLog.CatchMessage(ex);

            }
        }

        /// <summary>
        /// Loads path\assembyName.dll, creates the type assembyName.className with its public
        /// parameterless constructor, and invokes methodName with parameters. It returns that
        /// method's result, or null on any failure.
        /// </summary>
        public static object ProcessA(string path, string assembyName, string className, string methodName, object[] parameters)
        {
            object ret = null;
            System.Reflection.MethodInfo methodInfo = null;
            System.Reflection.ConstructorInfo constructInfo = null;
            Type type = null;
            object instance = null;
            Type[] paramTypes = null;
            try
            {
                // When the DLL is missing, a line is appended to assembly_log.txt in the same
                // folder and null is returned. The line is the current time followed directly by
                // the file name.
                if (!System.IO.File.Exists(path + @"\" + assembyName + ".dll"))
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path + @"\assembly_log.txt", true))
                    {

                        sw.WriteLine(DateTime.Now + assembyName + ".dll is not exist.");

                    }
                    return null;
                }

                // The type is looked up as assembyName.className, so its namespace must equal the
                // assembly name. If the lookup fails, type is null and the following call throws
                // into the catch.
                type = System.Reflection.Assembly.LoadFrom(path + @"\" + assembyName + ".dll").GetType(assembyName + "." + className);

                // The overload is chosen by the runtime types of the arguments: {"a", 5} looks for
                // (String, Int32). A null argument leaves its slot null, and GetMethod then
                // throws, so the result is null.
                paramTypes = new Type[parameters.GetUpperBound(0) + 1];
                int i = 0;
                foreach (object p in parameters)
                {
                    if (p != null)
                    {
                        paramTypes[i] = p.GetType();
                    }
                    i++;
                }

                methodInfo = type.GetMethod(methodName, paramTypes);
                // An instance is created even for a static method, so the type needs a public
                // parameterless constructor.
                constructInfo = type.GetConstructor(System.Type.EmptyTypes);
                instance = constructInfo.Invoke(null);

                // A void method yields null here. Exceptions thrown inside the invoked method also
                // end in the empty catch, without any log line.
                ret = methodInfo.Invoke(instance, parameters);
            }
            catch (Exception)
            {
            }
            finally
            {
                methodInfo = null;
                constructInfo = null;
                instance = null;
                type = null;
                paramTypes = null;
            }
            return ret;
        }
        /// <summary>
        /// Same as the plain stream export, except that FileName chooses the workbook format; the
        /// data is still written to the stream.
        /// </summary>
        public void Export(XamDataGrid xamDataGrid, Stream FileStreamLocation, string FileName)
        {
            try
            {
                lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
                excelWorksheetCounter = 0;
                levelGroup = -1;
                if (FileName.EndsWith(".xlsx"))
                    excelWorkbook = new Workbook(WorkbookFormat.Excel2007);
                else
                    excelWorkbook = new Workbook();
                excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");
                ExportXamDataGridRecords(xamDataGrid.Records, false);
               
                excelWorkbook.Save(FileStreamLocation);
                excelWorksheetCounter = 0;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);

            }
        }

        public void ExportImage(FrameworkElement element, String filename)
        {

            // The element (a chart, a grid ...) is painted through a brush at the origin, so its
            // position in the parent does not shift the image.
            VisualBrush V = new VisualBrush(element);

            // The element is drawn through a brush at the origin, so its position in the parent
            // does not shift the picture.
            DrawingVisual d = new DrawingVisual();
            DrawingContext c = d.RenderOpen();

            c.DrawRectangle(V, null, new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            c.Close();

            // The size is cast to int, which truncates; 300.7 gives 300. An element that has not
            // been laid out has zero size, and the bitmap constructor then throws to the caller.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96, 96, PixelFormats.Pbgra32);

            rtb.Render(d);
            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(rtb));

            // The PNG data is written to one fixed name in the temp folder, and each call
            // overwrites it.
            String imgFileName = System.IO.Path.GetTempPath() + "image1.bmp";
            using (Stream stream = File.Create(imgFileName))
            {
                png.Save(stream);
            }

            Infragistics.Excel.Workbook wbook = new Infragistics.Excel.Workbook();
            Worksheet wsheet1 = wbook.Worksheets.Add("Sheet1");
            // Image.FromFile keeps the temp file open until img.Dispose after the save.
            System.Drawing.Image img = System.Drawing.Image.FromFile(imgFileName);
            WorksheetImage wimg = new WorksheetImage(img);
            
            wimg.TopLeftCornerCell = wsheet1.Rows[0].Cells[0];
            //Vị trí cột
            int iwidth = img.Width / 65;
            //Vị trí dòng
            int iheight = img.Height / 18;
            wimg.BottomRightCornerCell = wsheet1.Rows[iheight].Cells[iwidth];
           
            WorksheetShapeGroup shapeGroup = new WorksheetShapeGroup();
            shapeGroup.Shapes.Add(wimg);
            wsheet1.Shapes.Add(shapeGroup);

            // Uses the default workbook format regardless of the file extension, then opens the
            // saved file through the shell.
            wbook.Save(filename);
            img.Dispose();
            if (File.Exists(filename))
            {
                System.Diagnostics.Process.Start(filename);
            }
        }

        /// <summary>
        /// Recursive walk. Group-by collections are matched by exact type; each child collection is
        /// written depth-first after its parent row, and every collection ends with a call to the
        /// summary writer.
        /// </summary>
        private void ExportXamDataGridRecords(RecordCollectionBase records, bool isShowAll)
		{
			if (records.GetType() == typeof(GroupByRecordCollection))
			{
                foreach (Record rc in records)
				{
                    GroupByRecord gRecord = (GroupByRecord)rc;
                    // Skips groups without children and groups whose description contains "(0
                    // items)". Neither gets a group row, and their contents are not visited.
                    if (gRecord.HasChildren && !gRecord.Description.Contains("(0 items)"))
                    {
                        MakeWorkSheetRow(gRecord, isShowAll);
                        ExportXamDataGridRecords(gRecord.ChildRecords, isShowAll);
                    }
				}
			}
            else
            {

                foreach (Record record in records)
                {
                    DataRecord dataRecord = record as DataRecord;
                    // The header is written before the data record with Index 0, even when that
                    // record is filtered out, because the header check runs before the filter
                    // check.
                    if (dataRecord != null && record.Index == 0)
                    {
                        MakeWorkSheetHeaderRow(record, isShowAll);
                    }
                    // Filtered-out data records are skipped unless isShowAll is set, and so are
                    // their children.
                    if (dataRecord != null && isShowAll == false && dataRecord.IsFilteredOut == true)
                    {
                        continue;
                    }

                    MakeWorkSheetRow(record, isShowAll);

                    if (record.HasChildren)
                    {
                        if (dataRecord != null)
                        {
                            // A data record's children are one collection per expandable field.
                            // Only the last one is exported, so with several child bands only the
                            // last band appears.
                            ExportXamDataGridRecords(dataRecord.ChildRecords[dataRecord.ChildRecords.Count - 1].ChildRecords, isShowAll);
                        }
                        else
                        {
                            GroupByRecord gRecord = record as GroupByRecord;
                            ExportXamDataGridRecords(gRecord.ChildRecords, isShowAll);

                        }
                    }
                }

            }
			// Runs for every collection, group collections included. Whether a summary row appears
			// depends on the collection's summary results.
			MakeWorkSheetSummaryRow(records, isShowAll);
		}

        /// <summary>
        /// Only the first lstFieldVisible.Count cells are checked. With three visible fields and
        /// level 2, a row holding values only in columns 3 and 4 counts as empty and gets
        /// overwritten.
        /// </summary>
        private bool CheckEmptyRow(WorksheetRow excelWorkSheetRow)
        {
            for (int i = 0; i < lstFieldVisible.Count; i++)
            {
                if (excelWorkSheetRow.Cells[i].Value != null)
                {
                    return false;
                }
            }
            return true;
        }

        private WorksheetRow MakeWorkSheetSummaryRow(RecordCollectionBase records, bool isShowAll)
        {
            int level = 0;
            // The outline level is taken from the collection's last record. An empty collection
            // uses level 0.
            if (records.Count > 0)
                level = GetHierarchichalLevel(records[records.Count - 1]);

            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            if (M_HEIGHT_ROW_EX != -1) excelWorkSheetRow.Height = Convert.ToInt32(M_HEIGHT_ROW_EX * 21);

            // Summaries under group rows go one level deeper, which places them in the same
            // columns as the grouped data rows.
            if (records.GetType() == typeof(GroupByRecordCollection))
            {
                level++;
            }

            // The summary writer moves down only when the current row is already used. It does not
            // advance the counter at the end, so the next writer finds the filled row and moves
            // past it through CheckEmptyRow.
            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                excelWorksheetCounter++;
                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
            }

            if (records.SummaryResults.Records.ParentRecord != null)
                excelWorkSheetRow.Hidden = !records.SummaryResults.Records.ParentRecord.IsExpanded;
            excelWorkSheetRow.OutlineLevel = level;
            // levelGroup holds the deepest level seen so far, and shallower summaries use it as
            // their column offset. OutlineLevel was already set from the real level. The field is
            // reset at the start of each Export call.
            if (levelGroup < level) { levelGroup = level; }
            else if (levelGroup > level)
                level = levelGroup;
            // Remembers the first summary row. Summaries for different fields share that row,
            // while a second summary on the same field drops to the next row: Sum and Count on one
            // column fill two rows, and a Sum on another column returns to the first.
            int tmpExcelWorksheetCounter = excelWorksheetCounter;
            for (int i = 0; i < records.SummaryResults.Count; i++)
            {
                if (records.SummaryResults[i].SourceField != null)
                {
                   
                    if (!isShowAll)
                    {
                        for (int j = 0; j < lstFieldVisible.Count; j++)
                        {
                            if (!lstFieldVisible[j].IsExpandableResolved)
                                if (lstFieldVisible[j].Name.Equals(records.SummaryResults[i].SourceField.Name))
                                {
                                    if (excelWorkSheetRow.Cells[j + level].Value != null)
                                    {
                                        excelWorksheetCounter++;
                                        excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
                                    }
                                    else
                                    {
                                        if (excelWorksheet.Rows[tmpExcelWorksheetCounter].Cells[j + level].Value == null)
                                        {
                                            excelWorksheetCounter = tmpExcelWorksheetCounter;
                                            excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

                                        }
                                    }
                                    excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, level, j);
                                    // The raw value is used only when the summary's StringFormat
                                    // is wrapped in braces; otherwise the display text is used.
                                    // Either way a decimal conversion is tried, and text that
                                    // cannot be converted is kept as text.
                                    object sumVal = ((records.SummaryResults[i].Value != null && records.SummaryResults[i].SummaryDefinition.StringFormat.StartsWith("{") && records.SummaryResults[i].SummaryDefinition.StringFormat.EndsWith("}")) ? records.SummaryResults[i].Value : records.SummaryResults[i].DisplayText);
                                    try
                                    {
                                        sumVal = Convert.ToDecimal(sumVal);
                                    }
                                    catch
                                    {
                                    }
                                    excelWorkSheetRow.Cells[j + level].Value = sumVal;
                                    // Tag "HL", "HC" or "HR" sets the alignment. Any other tag on
                                    // a numeric-editor field is read as a format: "{0:#,##0}"
                                    // gives the text after "{0:" without the last character,
                                    // "#,##0".
                                    if ( lstFieldVisible[j].Tag != null && !String.IsNullOrEmpty(lstFieldVisible[j].Tag.ToString()))
                                    {
                                        string tmp = lstFieldVisible[j].Tag.ToString();
                                        if (tmp.Equals("HL"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                        }
                                        else if (tmp.Equals("HC"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                        }
                                        else if (tmp.Equals("HR"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                        }
                                        else if (lstFieldVisible[j].Settings.EditorStyle != null && lstFieldVisible[j].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.FormatString = tmp.Substring(tmp.IndexOf("{0:")+3, tmp.Length - (tmp.IndexOf("{0:") + 3) - 1);
                                        }
                                    }

                                    // Stops at the first visible field with the summary's name.
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // In show-all mode, columns follow the bound DataTable's column order,
                        // matching the show-all header and data rows, and not the visible-field
                        // order.
                        DataView dr = records.DataPresenter.DataSource as DataView;

                        for (int j = 0; j < dr.Table.Columns.Count; j++)
                        {
                            if (dr.Table.Columns[j].ColumnName.Equals(records.SummaryResults[i].SourceField.Name))
                            {
                                excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, level, j);
                                // Alignment and format come from the field only when exactly one
                                // visible field has the column's name.
                                var LstField = lstFieldVisible.Where(p => p.Name == dr.Table.Columns[j].ColumnName);
                                if (LstField.Count() == 1)
                                {
                                    Field defField = LstField.First();
                                    if (defField.Tag != null && !String.IsNullOrEmpty(defField.Tag.ToString()))
                                    {
                                        string tmp = defField.Tag.ToString();
                                        if (tmp.Equals("HL"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
                                        }
                                        else if (tmp.Equals("HC"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
                                        }
                                        else if (tmp.Equals("HR"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
                                        }
                                        else if (defField.Settings.EditorStyle != null && defField.Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
                                        {
                                            excelWorkSheetRow.Cells[j + level].CellFormat.FormatString = tmp.Substring(tmp.IndexOf("{0:") + 3, tmp.Length - (tmp.IndexOf("{0:") + 3) - 1);

                                            //Xu ly tinh tong
                                            string s_cell_number = ((excelWorkSheetRow.Cells[j + level])).ToString();
                                            // The cell's text is cut between its first and last
                                            // '$', which gives the column letters when the text
                                            // has the form $C$12.
                                            string s_select_cell_colunm = s_cell_number.Substring(s_cell_number.IndexOf('$') + 1, s_cell_number.LastIndexOf('$') - (s_cell_number.IndexOf('$') + 1));

                                            // Writes a formula instead of the summary value. Row
                                            // Index 11 gives SUM(C1:C11); because Index is
                                            // zero-based, the range ends at the row just above the
                                            // summary.
                                            excelWorkSheetRow.Cells[j + level].ApplyFormula("=SUM(" + s_select_cell_colunm + "1:" + s_select_cell_colunm + excelWorkSheetRow.Index.ToString() + ")");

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

		/// <summary>
		/// Writes a column header row at the record's nesting level and advances the counter.
		/// </summary>
		private WorksheetRow MakeWorkSheetHeaderRow(Record record, bool isShowAll)
		{
			int level = GetHierarchichalLevel(record);
			WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

			excelWorksheet.DisplayOptions.PanesAreFrozen = true;
			// Freezes the rows down to and including this header. Each later header overwrites the
			// setting, so the last header written decides.
			excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenRows = 1 + level;
			excelWorkSheetRow.OutlineLevel = level;
            if (M_HEIGHT_HEAD_EX != -1) excelWorkSheetRow.Height = Convert.ToInt32(M_HEIGHT_HEAD_EX * 21);
			if (level == 0)
				excelWorkSheetRow.Hidden = false;
			else
			{
				// A nested header is hidden when its parent group or parent data record is
				// collapsed, matching the grid's expansion state.
				if (record.ParentRecord.GetType() == typeof(GroupByRecord))
					excelWorkSheetRow.Hidden = !record.ParentRecord.IsExpanded;
				else
					excelWorkSheetRow.Hidden = !record.ParentDataRecord.IsExpanded;
			}

			if (!isShowAll)
			{
				// This local list hides the field of the same name, so nested bands are labelled
				// from their own layout.
				List<Field> lstFieldVisible = record.FieldLayout.Fields.Where(b => b.Visibility == Visibility.Visible).ToList();
				for (int i = 0; i < lstFieldVisible.Count; i++)
				{
					if (!lstFieldVisible[i].IsExpandableResolved)
					{
						excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
						excelWorkSheetRow.Cells[i + level].Value = (lstFieldVisible[i].Label).ToString();
						if (lstFieldVisible[i].FixedLocation == FixedFieldLocation.FixedToNearEdge)
							excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenColumns = i + level + 1;
						excelWorkSheetRow.Worksheet.Columns[i + level].Width = (Convert.ToInt32(Math.Floor(lstFieldVisible[i].CellWidthResolved))) * 30;
					}
				}
			}
			else
			{
				DataRecord dataRcord = record as DataRecord;
				// Show-all headers require the record's data item to be a DataRowView, and use the
				// table's column names.
				DataRowView dr = dataRcord.DataItem as DataRowView;
				for (int i = 0; i < dr.DataView.Table.Columns.Count; i++)
				{
					excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
					excelWorkSheetRow.Cells[i + level].Value = (dr.DataView.Table.Columns[i].ColumnName).ToString();
				}
			}
			excelWorksheetCounter++;
			return excelWorkSheetRow;
		}

		/// <summary>
		/// Applies a solid light-gray fill to the header cell, shifted right by the nesting level.
		/// </summary>
		private WorksheetRow FormatHeaderCells(WorksheetRow excelWorkSheetRow, int level, int i)
		{
			excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = System.Drawing.Color.LightGray;
			excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;
			return excelWorkSheetRow;
		}

        /// <summary>
        /// Makes the summary cell bold; the column is shifted by level just as in the other
        /// writers.
        /// </summary>
        private WorksheetRow FormatSummaryCells(WorksheetRow excelWorkSheetRow, int level, int i)
        {
            excelWorkSheetRow.Cells[i + level].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
            return excelWorkSheetRow;
        }

		/// <summary>
		/// Writes one data record or group record at its nesting level and advances the counter.
		/// </summary>
		private WorksheetRow MakeWorkSheetRow(Record record, bool isShowAll)
		{
            int level = GetHierarchichalLevel(record);
			DataRecord dataRecord = record as DataRecord;
            GroupByRecord groupRecord = record as GroupByRecord;
            WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

            // Moves past a row that a summary writer left filled.
            if (!CheckEmptyRow(excelWorkSheetRow))
            {
                excelWorksheetCounter++;
                excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

            }

            if (M_HEIGHT_ROW_EX != -1) excelWorkSheetRow.Height = Convert.ToInt32(M_HEIGHT_ROW_EX * 21);
    		if (record != null)
			{
				// Top-level rows keep outline level 0 and stay visible. Deeper rows follow their
				// parent's expansion state.
				if (level > 0)
				{
					if (record.ParentRecord.GetType() == typeof(GroupByRecord))
						excelWorkSheetRow.Hidden = !record.ParentRecord.IsExpanded;
					else
						excelWorkSheetRow.Hidden = !record.ParentDataRecord.IsExpanded;
					excelWorkSheetRow.OutlineLevel = level;
				}
			}
            // The type is compared exactly, so every record that is not precisely a DataRecord is
            // written as a group row.
            if (record.GetType() == typeof(DataRecord))
            {
				if (dataRecord != null)

				{
                    #region If not Show All
					if (!isShowAll)
					{
                        for (int i = 0; i < lstFieldVisible.Count; i++)
                        {
                        // Cells are indexed by the field's Index, while output column i comes from
                        // the field's position in the visible list.
                        if (!dataRecord.Cells[lstFieldVisible[i].Index].Field.IsExpandableResolved)
						{
                            if (dataRecord.Cells[lstFieldVisible[i].Index].Field.DataType.Equals(typeof(String)))
                            {
                                // Values in fields whose text contains "type_link" are applied as
                                // formulas, as written by the hyperlink rewrite; an empty value is
                                // skipped. Other strings are trimmed.
                                if ((lstFieldVisible[i]).ToString().Contains("type_link"))
                                {
                                    string sFormula = ((dataRecord.Cells[lstFieldVisible[i].Index].Value).ToString()).Trim();
                                    if (!String.IsNullOrEmpty(sFormula))
                                        excelWorkSheetRow.Cells[i + level].ApplyFormula(sFormula);
                                }
                                else
                                {
                                    excelWorkSheetRow.Cells[i + level].Value = ((dataRecord.Cells[lstFieldVisible[i].Index].Value).ToString()).Trim();
                                }
                                

                            }
                            else
                                excelWorkSheetRow.Cells[i + level].Value = dataRecord.Cells[lstFieldVisible[i].Index].Value;
							// Date fields get the current thread culture's short date pattern.
							// Such fields skip the Tag handling below.
							if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("DateTextBox"))
								excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
							else if (lstFieldVisible[i].Tag != null && !String.IsNullOrEmpty(lstFieldVisible[i].Tag.ToString()))
							{
								string tmp = lstFieldVisible[i].Tag.ToString();
								if (tmp.Equals("HL"))
								{
									excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
								}
								else if (tmp.Equals("HC"))
								{
									excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
								}
								else if (tmp.Equals("HR"))
								{
									excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
								}
								else if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
								{
                                    // Same Tag rule as for summaries: "{0:N2}" gives "N2".
                                    excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = tmp.Substring(tmp.IndexOf("{0:") + 3, tmp.Length - (tmp.IndexOf("{0:") + 3) - 1);
								}
							}
						}
					}
					}
                    #endregion
                    else
                    {
                        // Show-all writes every table column in table order, including columns
                        // hidden in the grid.
                        DataRowView dr = dataRecord.DataItem as DataRowView;
                        for (int i = 0; i < dr.DataView.Table.Columns.Count; i++)
                        {
                            excelWorkSheetRow.Cells[i + level].Value = dr[dr.DataView.Table.Columns[i].ColumnName];
                        }

                    }
				}
            }
            else
            {
				{
					// The group description goes in the level column. The blue styling spans as
					// many columns as the first child's layout has fields, starting at that
					// column.
					excelWorkSheetRow.Cells[level].Value = groupRecord.Description;
                    for (int i = 0; i < groupRecord.ChildRecords[0].FieldLayout.Fields.Count; i++)
                        FormatGroupByRecordCells(excelWorkSheetRow, level, i);
				}
            }
            excelWorksheetCounter++;
            return excelWorkSheetRow;
		}

		/// <summary>
		/// Styles a group row cell with a blue fill, a light-blue left border and a medium black
		/// bottom border.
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
		/// Counts ancestors. A grouped record steps to its parent group, any other record steps to
		/// its parent data record. A data record under two group levels gives 2; a record in the
		/// child band of a top-level data record gives 1.
		/// </summary>
		private int GetHierarchichalLevel(Record record)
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
		#endregion
	}
}
