using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Arttpb;
using Xunit;

namespace Tests
{
    public class ArttpbTests
    {
        [Fact]
        public void PaymentLinesMatchOnlyWhenVoucherUnitCustomerAndAccountAllAgree()
        {
            var comparer = new PhItemComparer();
            var a = new PhItem("PT1000000001", "CTY", "KH01", "131");
            Assert.True(comparer.Equals(a, new PhItem("PT1000000001", "CTY", "KH01", "131")));
            Assert.False(comparer.Equals(a, new PhItem("PT1000000001", "CTY", "KH01", "1311")));
        }

        [Fact]
        public void DistinctPaymentLinesKeepOneItemPerKey()
        {
            var items = new[]
            {
                new PhItem("PT1", "CTY", "KH01", "131"),
                new PhItem("PT1", "CTY", "KH01", "131"),
                new PhItem("PT1", "CTY", "KH02", "131"),
            };
            Assert.Equal(2, items.Distinct(new PhItemComparer()).Count());
        }

        [Fact]
        public void MissingAmountsCountAsZero()
        {
            Assert.Equal(0m, PhanBo.ToDec(null));
            Assert.Equal(0m, PhanBo.ToDec(DBNull.Value));
            Assert.Equal(0m, DataTemp.LoadFrom(DBNull.Value, null, 5m, 7m).Tt_dn);
        }

        [Fact]
        public void AmountsAreWrittenWithAPointWhateverTheCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("vi-VN");
                Assert.Equal("1234.5", PhanBo.ToS(1234.5m));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void VoucherFilterWithoutADateSpansTheSmalldatetimeRange()
        {
            LocPhanbo loc = LocPhanbo.Create("PT1", "CTY", "KH01", "1111", "VND");
            Assert.Equal(new DateTime(1900, 1, 1), loc.Ngay_ct1);
            Assert.Equal(new DateTime(2079, 6, 6), loc.Ngay_ct2);
        }

        [Fact]
        public void VoucherFilterWithADateCoversThatDayOnly()
        {
            DateTime day = new DateTime(2024, 3, 15);
            LocPhanbo loc = LocPhanbo.Create("PT1", "CTY", "KH01", "1111", "VND", day);
            Assert.Equal(day, loc.Ngay_ct1);
            Assert.Equal(day, loc.Ngay_ct2);
        }

        [Fact]
        public void VoucherFilterIsReadAsTheAllocationFilter()
        {
            IPhanbo filter = LocPhanbo.Create("PT1", "CTY", "KH01", "1111", "VND", new DateTime(2024, 3, 15));
            Assert.Equal(new DateTime(2024, 3, 15), filter.M_NGAY_CT1);
            Assert.Equal("1111", filter.M_TK);
            Assert.Equal("CTY", filter.Ma_Dvcs);
            Assert.Equal("KH01", filter.Ma_kh);
        }

        [Fact]
        public void AllocationKindsOfTheViewsAreTheEnumsValues()
        {
            Assert.Equal(Arttpb.LoaiPb.Hoa_don, Arttpb.LoaiPb.HoaDon);
            Assert.Equal(Arttpb.LoaiPb.Han_tt, Arttpb.LoaiPb.ThanhToan);
            Assert.Equal(Apttpb.LoaiPb.Hoa_don, Apttpb.LoaiPb.HoaDon);
            Assert.Equal(Apttpb.LoaiPb.Han_tt, Apttpb.LoaiPb.ThanhToan);
        }

        [Fact]
        public void PaidDocumentNumberIsNotLookedUpForATableNameThatIsNotAnIdentifier()
        {
            Assert.Equal("", Ttpb.GetSo_ct_pb("PT1", "ph41; DROP TABLE ph41"));
        }

        [Fact]
        public void PurchasePaymentLinesMatchOnlyWhenAllFourKeysAgree()
        {
            var comparer = new Apttpb.PhItemComparer();
            var a = new Apttpb.PhItem("PC1", "CTY", "NCC01", "331");
            Assert.True(comparer.Equals(a, new Apttpb.PhItem("PC1", "CTY", "NCC01", "331")));
            Assert.False(comparer.Equals(a, new Apttpb.PhItem("PC1", "CTY2", "NCC01", "331")));
        }
    }
}
