using System.Data;
using Xunit;

namespace Tests
{
    public class EVROTROTests
    {
        [Fact]
        public void MultiRateVoucherWithoutLineRatesIsBookedAtTheMasterRate()
        {
            var source = new DataSet();
            DataTable grid = source.Tables.Add("grid");
            grid.Columns.Add("stt_rec"); grid.Columns.Add("ma_ct");
            grid.Rows.Add("A1", "HD1");
            EVROTRO.EVROTRO.dsSource0 = source;

            var ds = new DataSet();
            DataTable ph = ds.Tables.Add("ph");
            ph.Columns.Add("stt_rec"); ph.Columns.Add("ma_nt"); ph.Columns.Add("thue_suat");
            ph.Columns.Add("t_thue", typeof(decimal)); ph.Columns.Add("t_tien", typeof(decimal));
            ph.Rows.Add("A1", "VND", "10", 30m, 300m);
            DataTable ct = ds.Tables.Add("ct");
            ct.Columns.Add("key");
            foreach (string c in new[] { "thue", "tien", "ck" }) ct.Columns.Add(c, typeof(decimal));
            ct.Rows.Add("A1", 10m, 100m, 0m);
            ct.Rows.Add("A1", 20m, 200m, 0m);

            DataRow master = EVROTRO.EVROTRO.PrepareDataTax(ds, 2).Tables[0].Rows[0];

            Assert.Equal(30m, master["t_thue10_vnpt"]);
            Assert.Equal(300m, master["t_tien10_vnpt"]);
            Assert.Equal(0m, master["t_thue0"]);
        }
    }
}
