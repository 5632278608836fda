using System;
using System.Data;
using System.IO;
using System.Windows;
using Infragistics.Excel;

namespace ExcelUtilites
{
  /// <summary>
  /// The ExcelTool class is used to export a DataTable to an Excel worksheet.
  /// </summary>
  public class ExcelTool
  {
    /// <summary>
    /// Method to export a DataTable to Excel worksheet and open it in Excel.
    /// </summary>
    /// <param name="data">
    /// The data to export to Excel format.
    /// </param>
    public static void Export(DataTable data)
    {
      // set to en-US to make sure that number keep US format
      var oldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
      // ToString below runs under this culture, so numbers and dates come out in en-US format.
      System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
      var workbook = new Workbook();
      Worksheet worksheet = workbook.Worksheets.Add("Sheet1");
      
      DataRow dataRow;
      object dataObject;

      for (int i = 0; i < data.Rows.Count; i++)
      {
        dataRow = data.Rows[i];
        for (int j = 0; j < data.Columns.Count; j++)
        {
          dataObject = dataRow[j];
          // Null and DBNull values are skipped, so their cells stay empty rather than holding
          // text.
          if (dataObject != null && !(dataObject is DBNull))
            worksheet.Rows[i + 1].Cells[j].Value = dataObject.ToString();
        }
      }
      
      for (int i = 0; i < data.Columns.Count; i++)
      {
        worksheet.Rows[0].Cells[i].Value = data.Columns[i].ColumnName;
      }

      try
      {
        var sfd = new Microsoft.Win32.SaveFileDialog();
        sfd.DefaultExt = ".xls";
        sfd.Filter = "Excel documents (.xls)|*.xls";
        if (sfd.ShowDialog() == true)
        {
          string FileName = sfd.FileName;
          workbook.Save(FileName);
          System.Diagnostics.Process.Start(sfd.FileName);
        }
      }
      catch (IOException)
      {
        // IOException is taken to mean the target file is locked by another program.
        MessageBox.Show("File is opening, close it and save again!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
      }
      catch (Exception)
      {
      }
      // Restoring here only covers paths that return normally; an exception thrown before the try,
      // or one not caught below, leaves the thread on en-US.
      System.Threading.Thread.CurrentThread.CurrentCulture = oldCulture;
    }
    
    /// <summary>
    /// Helper method to create the column names in the Excel worksheet.
    /// </summary>
    /// <param name="index">
    /// A column index in the data table starting from 0.
    /// </param>
    /// <returns>
    /// The name of the column in Excel format, starting from A to Z, AA, AB, AC,...
    /// </returns>
    public static string ColumnName(int index)
    {
      // Indexes 26 to 701 give two letters, for example 27 gives 64+1 and 65+1, "AB"; larger
      // indexes go past "Z" in the first letter.
      if (index > 25)
        return char.ConvertFromUtf32(64 + (index / 26)) + char.ConvertFromUtf32(65 + (index % 26));
      else
        return char.ConvertFromUtf32(65 + index);
    }
  }
}
