using System.Data;
using System.IO;
using SysReport;
using Xunit;

namespace Tests
{
    public class SysReportTests
    {
        [Fact]
        public void ReportDriveKeysByCurrencyAndLanguage()
        {
            ReportDrive drive = new ReportDrive();

            Assert.Equal(@"VND\Việt", drive.GetPath(0, 0));
            Assert.Equal(@"NT\Việt - Anh", drive.GetPath(1, 2));
            // An unknown language falls back to Vietnamese.
            Assert.Equal(@"NT\Việt", drive.GetPath(3, 7));
        }

        [Fact]
        public void ReportDriveFindsTheLayoutFolderOfATemplateRow()
        {
            DataTable table = new DataTable();
            table.Columns.Add("mau");
            table.Columns.Add("lan");
            table.Columns.Add("report");
            table.Rows.Add(" Ngoại tệ ", "Anh ", " SO1 ");
            table.Rows.Add("USD", "Anh", "SO1");
            ReportDrive drive = new ReportDrive();

            Assert.EndsWith(@"Report\NT\E\", drive.GetPath(table.DefaultView[0]));
            // The report name is trimmed and given the layout extension.
            Assert.Equal(Path.Combine(drive.GetPath(table.DefaultView[0]), "SO1.repx"), drive.GetFile(table.DefaultView[0]));
            // A currency with no folder gives no path, so only the file name is left.
            Assert.Equal("", drive.GetPath(table.DefaultView[1]));
            Assert.Equal("SO1.repx", drive.GetFile(table.DefaultView[1]));
        }
    }
}
