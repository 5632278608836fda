using SmVcLib4;

namespace INSOCTPN4
{
    /// <summary>
    ///  phiếu nhập hàng bán bị trả lại
    /// </summary>
    public partial class FrmINSOCTPN4 : FormTrans
    {
    }
}
