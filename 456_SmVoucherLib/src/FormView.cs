using System.Data;
using System.Linq;
using LorlaNor.SM.FormBrowse2;

namespace SmVoucherLib
{
    /// <summary>
    /// The list of loaded vouchers a voucher window opens to pick one: the headers over the lines
    /// of the active header (LorlaNor's FormBrowse2), with totals under the header fields that
    /// ListFieldSum names.
    /// </summary>
    public class FormView : FormBrowse2
    {
        private readonly SysLib.SysObject sysObj;
        private string listFieldSum = string.Empty;

        public FormView(SysLib.SysObject SysObj, DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
            : base(SysObj, dv, dvCt, strBrowse, strBrowseCt, sFieldKey)
        {
            sysObj = SysObj;
        }

        public FormView(DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey)
            : base(dv, dvCt, strBrowse, strBrowseCt, sFieldKey)
        {
            sysObj = JalroTra.StartupBase.SysObj;
        }

        /// <summary>
        /// The header fields totalled under the grid, ';'-separated ("t_tien_nt;t_tien"); each
        /// total takes the format of its column.
        /// </summary>
        public string ListFieldSum
        {
            get { return listFieldSum; }
            set
            {
                listFieldSum = value ?? string.Empty;
                string sums = string.Join(";", listFieldSum.Split(';').Select(f => f.Trim()).Where(f => f != "").Select(f => f + ":S").ToArray());
                LorlaNor.SysFunc.CreateSumFieldList(sysObj, frmBrw.oBrowse, sums);
            }
        }
    }
}
