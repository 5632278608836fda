/*
 * Exports the rows, group headers and summaries of a XamDataGrid into one Infragistics Excel
 * worksheet, either to a file that is then opened or to a stream. Each public Export resets the
 * shared state (visible field list, row counter, deepest summary level) and starts a recursive
 * walk from the grid's top records. The walk writes a header row before the first data record of
 * each collection, a row per exported record and a summary row after each collection. Cells are
 * shifted right by the record's nesting level, and rows get outline levels and are hidden when
 * their parent is collapsed. All writers share excelWorksheetCounter as the row to write next.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq; 
using System.Collections.Generic;
using System.Windows; 
using System.IO; 
using System.Threading;

using Infragistics.Windows.DataPresenter;
using Infragistics.Excel;

using SmErrorLib; 
using LordeVik;

namespace JalroTra
{
	public class GridViewExporterControl
	{
		public Workbook excelWorkbook;
		public Worksheet excelWorksheet;
		/// <summary>
		/// Index of the worksheet row the next writer uses. Row writers advance it after writing,
		/// but the summary writer does not, so a summary row left empty is reused by the next row.
		/// </summary>
		public Int32 excelWorksheetCounter;
		/// <summary>
		/// Deepest summary level seen so far in the current export; -1 until the first summary row
		/// is written.
		/// </summary>
		int levelGroup = -1;
		/// <summary>
		/// Visible fields of the grid's first field layout. Their order sets the column order for
		/// data rows and summaries at every level, and their count bounds CheckEmptyRow.
		/// </summary>
		List<Field> lstFieldVisible;

		public GridViewExporterControl()
		{

		}

		public void Export(XamDataGrid xamDataGrid, string FileName, Boolean isShowAll)
		{
			DataView originalDataSource = null;
			try
			{
				lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();

				// Create initial worksheet where all data will be exported
				excelWorksheetCounter = 0;
				levelGroup = -1;

				// Only a name ending in lower-case ".xlsx" gets the Excel 2007 format; any other
				// name uses the Workbook default format.
				if (FileName.EndsWith(".xlsx"))
				{
					excelWorkbook = new Workbook(WorkbookFormat.Excel2007);
				}
				else
				{
					excelWorkbook = new Workbook();
				}

				excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");

				//Prepare data for export
				var fieldRecords = xamDataGrid.RecordManager.GetFilteredInDataRecords();
				fieldRecords.ToArray();

				// During the export the grid shows a DataTable copy of its DataView with all
				// changes accepted. The original view is put back after saving, or in the catch
				// block. A source that is not a DataView makes ToTable throw and ends in that
				// catch.
				var tempTable = (xamDataGrid.DataSource as DataView).ToTable();
				originalDataSource = xamDataGrid.DataSource as DataView;
				xamDataGrid.DataSource = tempTable.DefaultView;
				tempTable.AcceptChanges();

				// Call the recursive function to export the data from filtered records and 
				// export to Excel using the Infragistics.Excel function
				ExportXamDataGridRecords(xamDataGrid.Records, isShowAll);
				excelWorkbook.Save(FileName);

				// The saved file is opened with its associated application, and the grid is
				// rebound only after that call returns.
				if (File.Exists(FileName))
				{
					Process.Start(FileName);
				}

				excelWorksheetCounter = 0;
				xamDataGrid.DataSource = originalDataSource;
			}

			catch (Exception ex)
			{
				// Exceptions are logged and not rethrown, so the caller cannot tell that the
				// export failed; the grid is rebound to its original view first.
				if (originalDataSource != null) xamDataGrid.DataSource = originalDataSource;
				ErrorLog.CatchMessage(ex);
			}
		}

		/// <summary>
		/// The stream variant always uses the Workbook default format, leaves the grid's binding
		/// untouched and exports only visible fields.
		/// </summary>
		public void Export(XamDataGrid xamDataGrid, Stream FileStreamLocation)
		{
			try
			{
				lstFieldVisible = xamDataGrid.FieldLayouts[0].Fields.Where(b => b.Visibility == Visibility.Visible).ToList();

				// Create initial worksheet where all data will be exported
				excelWorksheetCounter = 0;
				levelGroup = -1;
				excelWorkbook = new Workbook();
				excelWorksheet = excelWorkbook.Worksheets.Add("GridViewExporter");

				// Call the recursive function to export the data from filtered records and
				// export to Excel using the Infragistics.Excel function
				ExportXamDataGridRecords(xamDataGrid.Records, false);
				excelWorkbook.Save(FileStreamLocation);

				excelWorksheetCounter = 0;
			}

			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}

		private void ExportXamDataGridRecords(RecordCollectionBase records, Boolean isShowAll)
		{
			// This function export the XamDataGrid records into the Excel using Infragistics.Excel function. It is called
			// in a recursive way to extract the data from the hierarchical structure of the records

			DataRecord dataRecord;
			GroupByRecord groupRecord;

			// This is an exact type test. A group-by collection gets one row per group, followed
			// by that group's children; any other collection is walked as records that may need a
			// header.
			if (records.GetType() == typeof(GroupByRecordCollection))
			{
				foreach (GroupByRecord groupByRecord in records)
				{
					//Add child records of each group if available
					if (groupByRecord.HasChildren)
					{
						// Groups whose description contains "(0 items)" are skipped together with
						// their children.
						if (!groupByRecord.Description.Contains("(0 items)"))
						{
							MakeWorkSheetRow(groupByRecord, isShowAll);
							ExportXamDataGridRecords(groupByRecord.ChildRecords, isShowAll);
						}
					}
				}
			}
			else
			{
				foreach (Record record in records)
				{
					dataRecord = record as DataRecord;

					// The header goes before the data record at index 0, so each child band gets
					// its own header line above its first row.
					if (dataRecord != null && record.Index == 0) //Add the header records
					{
						MakeWorkSheetHeaderRow(record, isShowAll);
					}

					MakeWorkSheetRow(record, isShowAll);

					if (record.HasChildren)
					{
						if (dataRecord != null)
						{
							// A data record's walk descends only into the children of its last
							// child record, so with several child bands just the last one is
							// exported.
							ExportXamDataGridRecords(dataRecord.ChildRecords[dataRecord.ChildRecords.Count - 1].ChildRecords, isShowAll);
						}
						else
						{
							groupRecord = record as GroupByRecord;
							ExportXamDataGridRecords(groupRecord.ChildRecords, isShowAll);
						}
					}
				}
			}

			// Add the summary records
			MakeWorkSheetSummaryRow(records);
		}

		private bool CheckEmptyRow(WorksheetRow excelWorkSheetRow)
		{
			// Only the first lstFieldVisible.Count cells are checked. Nested rows start at column
			// level, so their rightmost cells are never looked at.
			for (int i = 0; i < lstFieldVisible.Count; i++)
			{
				if (excelWorkSheetRow.Cells[i].Value != null)
				{
					return false;
				}
			}
			return true;
		}

		private WorksheetRow MakeWorkSheetSummaryRow(RecordCollectionBase records)
		{
			// Add summary records
			var level = GetHierarchichalLevel(records[records.Count - 1]);
			// The level comes from the collection's last record, so the collection must not be
			// empty. A group-by collection's summary is placed one level deeper, under its groups.
			var excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

			if (records.GetType() == typeof(GroupByRecordCollection))
			{
				level++;
			}

			// The current row is reused while it is still empty, for example after a summary row
			// that got no values; otherwise the next row is taken.
			if (!CheckEmptyRow(excelWorkSheetRow))
			{
				excelWorksheetCounter++;
				excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
			}

			if (records.SummaryResults.Records.ParentRecord != null)
			{
				excelWorkSheetRow.Hidden = !records.SummaryResults.Records.ParentRecord.IsExpanded;
			}

			// The outline level is set before level may be raised below, so levelGroup only moves
			// the columns. Example: with levelGroup 2, a level 1 summary gets outline level 1, but
			// its cells start two columns right of the field position.
			excelWorkSheetRow.OutlineLevel = level;

			if (levelGroup < level)
			{
				levelGroup = level;
			}
			else if (levelGroup > level)
			{
				level = levelGroup;
			}

			for (int i = 0; i < records.SummaryResults.Count; i++)
			{
				// Summaries without a source field are skipped. Each remaining summary is written
				// under the first non-expandable visible field with the same name, in bold.
				if (records.SummaryResults[i].SourceField != null)
				{
					for (int j = 0; j < lstFieldVisible.Count; j++)
					{
						if (!lstFieldVisible[j].IsExpandableResolved && lstFieldVisible[j].Name.Equals(records.SummaryResults[i].SourceField.Name))
						{
							excelWorkSheetRow = FormatSummaryCells(excelWorkSheetRow, level, j);

							// The raw Value is preferred so the cell holds the number; DisplayText
							// is used only when Value is null.
							excelWorkSheetRow.Cells[j + level].Value = records.SummaryResults[i].Value != null ? records.SummaryResults[i].Value : records.SummaryResults[i].DisplayText;

							if (lstFieldVisible[j].Tag == null || string.IsNullOrEmpty(lstFieldVisible[j].Tag.ToString()))
							{
								break;
							}

							var format = lstFieldVisible[j].Tag.ToString();

							// A Tag of "HL", "HC" or "HR" only sets the alignment. Any other Tag
							// is treated as a format string and applied only to fields edited with
							// XamNumericEditor.
							if (format.Equals("HL"))
							{
								excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
								break;
							}

							else if (format.Equals("HC"))
							{
								excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
								break;
							}

							else if (format.Equals("HR"))
							{
								excelWorkSheetRow.Cells[j + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
								break;
							}

							else if (lstFieldVisible[j].Settings.EditorStyle == null || !lstFieldVisible[j].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
							{
								break;
							}

							// Takes the text between "{0:" and the last character. Example: Tag
							// "{0:#,##0.00}" gives Substring(3, 12 - 0 - 3 - 1) = "#,##0.00".
							excelWorkSheetRow.Cells[j + level].CellFormat.FormatString = format.Substring(format.IndexOf("{0:") + 3, format.Length - format.IndexOf("{0:") - 3 - 1);
							break;
						}
					}
				}
			}
			return excelWorkSheetRow;
		}

		private WorksheetRow MakeWorkSheetHeaderRow(Record record, Boolean isShowAll)
		{
			// Add Header records
			int level = GetHierarchichalLevel(record);
			WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

			// Panes are frozen at every header, so the last header written decides the frozen
			// rows: 1 + level, e.g. 3 rows for a header at level 2.
			excelWorksheet.DisplayOptions.PanesAreFrozen = true;
			excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenRows = 1 + level;
			excelWorkSheetRow.OutlineLevel = level;
			if (level == 0)
			{
				excelWorkSheetRow.Hidden = false;
			}
			else if (record.ParentRecord.GetType() == typeof(GroupByRecord))
			{
				excelWorkSheetRow.Hidden = !record.ParentRecord.IsExpanded;
			}
			else
			{
				excelWorkSheetRow.Hidden = !((DataRecord)record.ParentDataRecord).IsExpanded;
			}

			// Without isShowAll, headers come from the visible fields of this record's own layout.
			// With it, every column of the underlying DataTable is named, which needs the record's
			// DataItem to be a DataRowView.
			if (!isShowAll)
			{
				var lstFieldHeders = record.FieldLayout.Fields.Where(b => b.Visibility == Visibility.Visible).ToList();

				for (int i = 0; i < lstFieldHeders.Count; i++)
				{
					if (!lstFieldHeders[i].IsExpandableResolved)
					{
						excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
						excelWorkSheetRow.Cells[i + level].Value = lstFieldHeders[i].Label.ToString();

						if (lstFieldHeders[i].FixedLocation == FixedFieldLocation.FixedToNearEdge)
						{
							// Columns are frozen up to and including a field fixed to the near
							// edge. Example: such a field at index 1 on level 0 freezes 2 columns.
							excelWorksheet.DisplayOptions.FrozenPaneSettings.FrozenColumns = i + level + 1;
						}

						// Width is the whole-pixel cell width times 35. Example: 80.6 px gives 80
						// * 35 = 2800 width units.
						excelWorkSheetRow.Worksheet.Columns[i + level].Width = (Convert.ToInt32(Math.Floor(lstFieldHeders[i].CellWidthResolved))) * 35;
					}
				}
			}

			else
			{
				var dataRecordHeader = record as DataRecord;
				var dataRowViewHeader = dataRecordHeader.DataItem as DataRowView;
				for (int i = 0; i < dataRowViewHeader.DataView.Table.Columns.Count; i++)
				{
					excelWorkSheetRow = FormatHeaderCells(excelWorkSheetRow, level, i);
					excelWorkSheetRow.Cells[i + level].Value = dataRowViewHeader.DataView.Table.Columns[i].ColumnName.ToString();
				}
			}

			excelWorksheetCounter++;

			return excelWorkSheetRow;
		}

		private WorksheetRow FormatHeaderCells(WorksheetRow excelWorkSheetRow, int level, int i)
		{
			excelWorkSheetRow.Cells[i + level].CellFormat.FillPatternForegroundColor = System.Drawing.Color.LightGray;
			excelWorkSheetRow.Cells[i + level].CellFormat.FillPattern = FillPatternStyle.Solid;

			return excelWorkSheetRow;
		}

		private WorksheetRow FormatSummaryCells(WorksheetRow excelWorkSheetRow, int level, int i)
		{
			excelWorkSheetRow.Cells[i + level].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;

			return excelWorkSheetRow;
		}

		private WorksheetRow MakeWorkSheetRow(Record record, Boolean isShowAll)
		{
			//Add data records
			//Be carefull GroupByRecord can have DataRecords as children but DataRecord can have GroupBuRecord as children
			int level = GetHierarchichalLevel(record);
			var dataRecord = record as DataRecord;
			var groupRecord = record as GroupByRecord;
			WorksheetRow excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];

			if (!CheckEmptyRow(excelWorkSheetRow))
			{
				excelWorksheetCounter++;
				excelWorkSheetRow = excelWorksheet.Rows[excelWorksheetCounter];
			}

			if (record != null)
			{
				// Level 0 rows are shown and not outlined, also when they reuse an empty summary row.
				if (level > 0)
				{ 
					// A parent group hides the row when collapsed; otherwise the nearest parent
					// data record's expansion decides.
					if (record.ParentRecord.GetType() == typeof(GroupByRecord))
					{
						excelWorkSheetRow.Hidden = !record.ParentRecord.IsExpanded;
					}
					else
					{
						excelWorkSheetRow.Hidden = !((DataRecord)record.ParentDataRecord).IsExpanded;
					}

					excelWorkSheetRow.OutlineLevel = level;
				}
				else
				{
					excelWorkSheetRow.Hidden = false;
					excelWorkSheetRow.OutlineLevel = 0;
				}

				// This is an exact type test. Any record that is not exactly a DataRecord is
				// written as a group row, which reads groupRecord and so expects a GroupByRecord.
				if (record.GetType() == typeof(DataRecord) && dataRecord != null)
				{
					if (!isShowAll)
					{
						for (int i = 0; i < lstFieldVisible.Count; i++)
						{
							// Cells are found by the field Index from the first layout's visible
							// list and written at column i + level, so deeper rows shift right.
							if (!dataRecord.Cells[lstFieldVisible[i].Index].Field.IsExpandableResolved)
							{
								excelWorkSheetRow.Cells[i + level].Value = dataRecord.Cells[lstFieldVisible[i].Index].Value;

								if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("DateTextBox"))
								{
									// Date fields use the current culture's short date pattern,
									// and their Tag is ignored.
									excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
								}
								else if (lstFieldVisible[i].Tag != null && !string.IsNullOrEmpty(lstFieldVisible[i].Tag.ToString()))
								{
									var format = lstFieldVisible[i].Tag.ToString();

									if (format.Equals("HL"))
									{
										excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Left;
									}

									else if (format.Equals("HC"))
									{
										excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Center;
									}

									else if (format.Equals("HR"))
									{
										excelWorkSheetRow.Cells[i + level].CellFormat.Alignment = HorizontalCellAlignment.Right;
									}

									else if (lstFieldVisible[i].Settings.EditorStyle != null && lstFieldVisible[i].Settings.EditorStyle.TargetType.Name.Equals("XamNumericEditor"))
									{
										// This uses the same Tag extraction as summaries: "{0:N0}"
										// becomes "N0".
										excelWorkSheetRow.Cells[i + level].CellFormat.FormatString = format.Substring(format.IndexOf("{0:") + 3, format.Length - format.IndexOf("{0:") - 3 - 1);
									}
								}
							}
						}
					}
					else
					{
						//Get Record DataTable Version. When Xam mode is DataTableView
						var dataRecordContent = dataRecord.DataItem as DataRowView;
						for (int i = 0; i < dataRecordContent.DataView.Table.Columns.Count; i++)
						{
							excelWorkSheetRow.Cells[i + level].Value = dataRecordContent[dataRecordContent.DataView.Table.Columns[i].ColumnName];
						}
					}
				}
				else
				{
					// The description goes in the first column of the group's level. The blue
					// styling spans as many columns as the first child's layout has fields.
					excelWorkSheetRow.Cells[level].Value = groupRecord.Description;
					for (int i = 0; i < groupRecord.ChildRecords[0].FieldLayout.Fields.Count; i++)
					{
						FormatGroupByRecordCells(excelWorkSheetRow, level, i);
					}
				}
			}

			excelWorksheetCounter++;

			return excelWorkSheetRow;
		}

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
		/// Each step goes to the parent GroupByRecord when there is one, otherwise to the parent
		/// DataRecord, adding one per step. Example: a top-level group's data record returns 1, and
		/// a record in that record's child band returns 2.
		/// </summary>
		private int GetHierarchichalLevel(Record record)
		{
			// Get the hierarchical level
			int level = 0;
			while (record.ParentDataRecord != null || record.ParentRecord != null)
			{

				if (record.ParentRecord.GetType() == typeof(GroupByRecord))
				{
					level++;
					record = (Record)record.ParentRecord;
				}
				else
				{
					level++;
					record = (Record)record.ParentDataRecord;
				}
			}
			return level;
		}
	}
}
