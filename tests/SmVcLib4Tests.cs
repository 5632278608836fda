using System.Collections.Generic;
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
    }
}
