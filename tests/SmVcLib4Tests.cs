using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SmVcLib4;
using Xunit;

namespace Tests
{
    public class SmVcLib4Tests
    {
        [Fact]
        public void DacoPNCAnnouncesAChangeOnlyWhenTheFlagFlips()
        {
            var data = new VoucherData();
            var changes = new List<string>();
            data.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            data.DacoPNC = false;   // unset reads as false: no change
            data.DacoPNC = true;
            data.DacoPNC = true;
            data.DacoPNC = false;

            Assert.Equal(new[] { "DacoPNC", "DacoPNC" }, changes);
            Assert.False(data.DacoPNC);
        }

        [Fact]
        public void DieuChinhLoai90MergesEachVouchersType90LinesIntoOneNoteLineWithNoAmount()
        {
            // No SysObject loads under Mono, so the options (amount format, dmloai's text) are not
            // read and the note falls back to the plain reduced total; the foreign-currency branch
            // (mau "1") needs those options and is left out. It runs in its own domain: once another
            // test has failed to load DalnoLio.StartupBase, Mono fails every later caller at once.
            AppDomain domain = AppDomain.CreateDomain("Loai90", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(MergeType90Lines);
                Assert.Equal(new[] { "A|10|Hang A|cai|100|10|100|10", "B|10|Hang B|cai|70|7|70|7", "A|90|50||0|0|0|0" },
                    (string[])domain.GetData("lines"));
            }
            finally { AppDomain.Unload(domain); }
        }

        private static void MergeType90Lines()
        {
            var ds = new DataSet();
            DataTable ph = ds.Tables.Add("ph");
            ph.Columns.Add("stt_rec"); ph.Columns.Add("ma_nt");
            DataTable ct = ds.Tables.Add("ct");
            foreach (string c in new[] { "stt_rec", "ma_loai", "ten_vt", "dvt" }) ct.Columns.Add(c);
            foreach (string c in new[] { "tien2", "thue", "tien_nt2", "thue_nt" }) ct.Columns.Add(c, typeof(decimal));
            ph.Rows.Add("A", "VND");
            ph.Rows.Add("B", "VND");
            ct.Rows.Add("A", "10", "Hang A", "cai", 100m, 10m, 100m, 10m);
            ct.Rows.Add("A", "90", "Giam 1", "cai", -20m, 0m, -20m, 0m);
            ct.Rows.Add("B", "10", "Hang B", "cai", 70m, 7m, 70m, 7m);
            ct.Rows.Add("A", "90 ", "Giam 2", "cai", -30m, 0m, -30m, 0m);

            StartUpTrans.DieuChinhLoai90(ds, "0");

            AppDomain.CurrentDomain.SetData("lines", ct.Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray)).ToArray());
        }
    }
}
