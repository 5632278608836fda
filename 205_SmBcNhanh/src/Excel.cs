/*
 * Gathers XamDataGrid contents into one in-memory workbook, one worksheet per Add call, and Save
 * then writes it to disk and opens the file. Each sheet gets a bold, centred, wrapped header row
 * of field labels, then one row per record of the grid's DataView, using only the first field
 * layout.
 */
using Infragistics.Documents.Excel;
using Infragistics.Windows.DataPresenter;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SmBcNhanh
{
    class Excel
    {
        private Workbook theWorkBook = new Workbook();

        public Excel()
        {
        }

        /// <summary>
        /// DataSource must be a DataView, or view is null and the loop throws; a null DataSource
        /// adds no sheet at all.
        /// </summary>
        internal void Add(XamDataGrid grd, string pagename)
        {
            if (grd.DataSource == null) return;

            Infragistics.Documents.Excel.Worksheet ws = theWorkBook.Worksheets.Add(pagename);
            int row = 0;

            for (int j = 0; j < grd.FieldLayouts[0].Fields.Count; j++)
            {
                Infragistics.Windows.DataPresenter.Field field = grd.FieldLayouts[0].Fields[j];
                var obj = field.Width;
                int w = 0;
                // A set width is scaled by 40, so 100 becomes 4000; unset fields get 4550.
                if (obj != null) w = int.Parse(obj.ToString()) * 40;
                else w = 4550;
                var sName = field.Name;
                ws.Rows[row].Cells[j].Value = field.Label;
                ws.Rows[row].Cells[j].CellFormat.WrapText = ExcelDefaultableBoolean.True;
                ws.Rows[row].Cells[j].CellFormat.Alignment = HorizontalCellAlignment.Center;
                ws.Rows[row].Cells[j].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                if (w > ws.Columns[j].Width) ws.Columns[j].Width = w;
            }

            row++;
            DataView view = grd.DataSource as DataView;

            foreach (DataRowView r in view)
            {
                for (int j = 0; j < grd.FieldLayouts[0].Fields.Count; j++)
                {
                    var field = grd.FieldLayouts[0].Fields[j];
                    ws.Rows[row].Cells[j].Value = r[field.Name];
                    ws.Rows[row].Cells[j].CellFormat.WrapText = ExcelDefaultableBoolean.True;
                }
                row++;
            }
            ws.DisplayOptions.PanesAreFrozen = true;
        }

        internal void Save(string filename)
        {
            // Makes the first sheet the one shown on opening; this throws if Add never created a
            // sheet.
            theWorkBook.WindowOptions.SelectedWorksheet = theWorkBook.Worksheets.ElementAt(0);

            theWorkBook.Save(filename);

            if (File.Exists(filename))
                Process.Start(filename);
        }
    }
}
