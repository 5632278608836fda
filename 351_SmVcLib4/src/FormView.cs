using System.Data;

namespace SmVcLib4
{
    /// <summary>
    /// The list of loaded or found vouchers a v4 voucher window opens (headers over the lines of
    /// the active header, totals under ListFieldSum): SmVoucherLib's FormView, the browse the v4
    /// modules share with v3 (LorlaNor's FormBrowse2, on DalnoLio's SysObject).
    /// </summary>
    public class FormView : SmVoucherLib.FormView
    {
        public FormView(SysLib.SysObject SysObj, DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
            : base(SysObj, dv, dvCt, strBrowse, strBrowseCt, sFieldKey)
        {
        }

        public FormView(DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
            : base(DalnoLio.StartupBase.SysObj, dv, dvCt, strBrowse, strBrowseCt, sFieldKey)
        {
        }

        /// <summary>
        /// A pick list of found vouchers (pickMode 1): Enter picks the voucher, see ShowDialog2.
        /// </summary>
        public FormView(DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey, int pickMode)
            : base(DalnoLio.StartupBase.SysObj, dv, dvCt, strBrowse, strBrowseCt, sFieldKey, pickMode)
        {
        }
    }
}
