using JalroTra.ControlLib;
using Xunit;

namespace Tests
{
    // The members lib2 opened to waiting modules that load no WPF type: Cat_Dau called as an
    // extension on a string, in JalroTra's ControlFunction and in DalnoLio's.
    public class Lib2Tests
    {
        [Fact]
        public void CatDauIsCallableAsAnExtension()
        {
            Assert.Equal("Bang ke phieu nhap", "Bảng kê phiếu nhập".Cat_Dau());
            Assert.Equal(ControlFunction.Cat_Dau("Đường số 1"), "Đường số 1".Cat_Dau());
        }

        [Fact]
        public void DalnoLioCatDauIsCallableAsAnExtension()
        {
            Assert.Equal("Tai san co dinh", DalnoLio.ControlLib.ControlFunction.Cat_Dau("Tài sản cố định"));
            Assert.Equal("Tai san", DalnoLio.ControlLib.ControlFunction.Cat_Dau(str: "Tài sản"));
        }
    }
}
