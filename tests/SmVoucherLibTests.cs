using System;
using System.Data;
using SmVoucherLib;
using TaxInfo = SmWeb.Tracuu.TaxInfo;
using Xunit;

namespace Tests
{
    public class SmVoucherLibTests
    {
        [Fact]
        public void NewVoucherNumberFollowsTheSeriesFormatAndFieldWidth()
        {
            Assert.Equal("  PK0012", VoucherText.FormatSoct("PK{0:0000}", 12, 8));
        }

        [Fact]
        public void VoucherNumberIsReadBackOnlyWhenItMatchesTheSeriesFormat()
        {
            decimal n;
            Assert.True(VoucherText.TryParseSoct("PK{0:0000}", " PK0012", out n));
            Assert.Equal(12m, n);
            Assert.False(VoucherText.TryParseSoct("PK{0:0000}", "PX0012", out n));
        }

        [Fact]
        public void VoucherNumberMustLieInTheSeriesRange()
        {
            Assert.True(VoucherText.InRange("AA/{0:0000000}", 1, 50, "AA/0000050"));
            Assert.False(VoucherText.InRange("AA/{0:0000000}", 1, 50, "AA/0000051"));
        }

        [Fact]
        public void SavedVoucherGoesAfterTheNewRowInDateThenNumberOrder()
        {
            DataTable ph = new DataTable();
            ph.Columns.Add("stt_rec", typeof(string));
            ph.Columns.Add("ngay_ct", typeof(DateTime));
            ph.Columns.Add("so_ct", typeof(string));
            ph.Rows.Add("", DBNull.Value, "");
            ph.Rows.Add("A1", new DateTime(2024, 1, 5), "0003");
            ph.Rows.Add("A2", new DateTime(2024, 1, 10), "0001");
            ph.Rows.Add("A3", new DateTime(2024, 1, 5), "0002");

            Assert.Equal(3, VoucherText.ListPosition(ph, "A2"));
            Assert.Equal(1, VoucherText.ListPosition(ph, "A3"));
            Assert.Equal(0, VoucherText.ListPosition(ph, ""));
            Assert.Equal(-1, VoucherText.ListPosition(ph, "ZZ"));
        }

        [Fact]
        public void EmailListAcceptsOnlyWellFormedAddresses()
        {
            Assert.True(StartUpTrans.IsValidEmail("ke.toan@cty.com.vn; mua.hang@cty.vn"));
            Assert.False(StartUpTrans.IsValidEmail("ke.toan@cty"));
            Assert.False(StartUpTrans.IsValidEmail(" "));
        }

        [Fact]
        public void ExportFileNameUsesTheInvoiceFormSeriesAndNumber()
        {
            DataTable ph = new DataTable();
            ph.Columns.Add("ma_ct", typeof(string));
            ph.Columns.Add("mau_hd", typeof(string));
            ph.Columns.Add("so_seri", typeof(string));
            ph.Columns.Add("so_ct", typeof(string));
            ph.Columns.Add("ngay_ct", typeof(DateTime));
            ph.Rows.Add("HD1", "01GTKT0/001", "AA/22E", " 0000123", new DateTime(2024, 3, 1));
            ph.Rows.Add("PN1", "", "", "PN0007", new DateTime(2024, 3, 2));

            Assert.Equal("01GTKT0_001AA_22E_0000123.pdf", VoucherText.ExportFileName(ph.DefaultView[0]));
            Assert.Equal("PN1_PN0007_20240302.pdf", VoucherText.ExportFileName(ph.DefaultView[1]));
        }

        [Fact]
        public void TaxInfoReadsTheValueOfAKeyIgnoringCase()
        {
            DataTable details = new DataTable();
            details.Columns.Add("key", typeof(string));
            details.Columns.Add("value", typeof(string));
            details.Rows.Add("ten_dorsarel_ty", " Công ty A ");
            details.Rows.Add("DIA_CHI", "Hà Nội");
            TaxInfo info = new TaxInfo("0101234567", details);

            Assert.False(info.IsEmpty);
            Assert.Equal("Công ty A", info["ten_dorsarel_ty"]);
            Assert.Equal("Hà Nội", info["dia_chi"]);
            Assert.Equal("", info["status"]);
        }

        [Fact]
        public void TaxInfoStaysEmptyWhenTheLookupFails()
        {
            // The tax-authority service cannot be reached here, so the lookup fails.
            TaxInfo info = new TaxInfo("0101234567");

            Assert.True(info.IsEmpty);
            Assert.Equal("", info["dia_chi"]);
        }
    }
}
