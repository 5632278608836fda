using System.Collections.Generic;

namespace SmPreExData
{
    /// <summary>
    /// The data context of DanhSachMaCT's voucher grid: the grid binds its DataSource to Vouchers.
    /// </summary>
    public class CommunityViewModel
    {
        public CommunityViewModel(List<VoucherViewModel> vouchers)
        {
            Vouchers = vouchers;
        }

        public List<VoucherViewModel> Vouchers { get; private set; }
    }
}
