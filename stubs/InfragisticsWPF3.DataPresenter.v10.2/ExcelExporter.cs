// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// Export of the grid's records to an Excel workbook.
using System.Linq;
using System.Windows;
using Infragistics.Excel;

namespace Infragistics.Windows.DataPresenter.ExcelExporter
{
    public class DataPresenterExcelExporter
    {
        /// <summary>Writes the visible fields (labels in the first row) and the shown data records to a new
        /// worksheet, then saves the workbook to the file in the given format.</summary>
        public void Export(DataPresenterBase dataPresenter, string fileName, WorkbookFormat workbookFormat)
        {
            var workbook = new Workbook(workbookFormat);
            var sheet = workbook.Worksheets.Add("Sheet1");
            var layout = dataPresenter.DefaultFieldLayout;
            var fields = layout.Fields.Where(f => f.Visibility == Visibility.Visible).ToList();
            for (int c = 0; c < fields.Count; c++)
                sheet.Rows[0].Cells[c].Value = fields[c].Label == null ? fields[c].Name : fields[c].Label.ToString();
            int row = 1;
            foreach (var rec in dataPresenter.RecordManager.GetFilteredInDataRecords())
            {
                if (rec.Visibility != Visibility.Visible) continue;
                for (int c = 0; c < fields.Count; c++)
                {
                    var cell = rec.Cells[fields[c]];
                    sheet.Rows[row].Cells[c].Value = cell == null ? null : cell.Value;
                }
                row++;
            }
            workbook.Save(fileName);
        }
    }
}
