using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class TorriLixTests
    {
        [Fact]
        public void BvmtWritesTheFormTheArgsAndOneDetailPerRow()
        {
            var data = new DataTable();
            data.Columns.Add("ma_so");
            data.Columns.Add("tien", typeof(decimal));
            data.Rows.Add("[21]", 1250.5m);
            data.Rows.Add("[22]", 0m);
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            try
            {
                string rs = TorriLix.BVMT.Save(path, "01_TBVMT_TT80_283.xml", data, new Dictionary<string, object> { { "TINH_THANH", "Hà Nội" } });

                Assert.Equal("OK", rs);
                XElement doc = XElement.Load(path);
                XElement general = doc.Element("HSoKhaiThue").Element("TTinChung").Element("TTinTKhaiThue");
                Assert.Equal("01_TBVMT_TT80", general.Element("TKhaiThue").Element("maTKhai").Value);
                Assert.Equal("283", general.Element("TKhaiThue").Element("pbanTKhaiXML").Value);
                Assert.Equal("Hà Nội", general.Element("TINH_THANH").Value);
                var rows = doc.Element("HSoKhaiThue").Element("CTieuTKhaiChinh").Elements("ChiTiet").ToList();
                Assert.Equal(2, rows.Count);
                Assert.Equal("[21]", rows[0].Element("ma_so").Value);
                Assert.Equal("1250.5", rows[0].Element("tien").Value);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
