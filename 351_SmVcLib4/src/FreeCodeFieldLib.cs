using System.Data;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SysObject = SysLib.SysObject;

namespace SmVcLib4
{
    /// <summary>
    /// The free-code fields of a v4 voucher's lines: SmVoucherLib.FreeCodeFieldLib's work on the
    /// module's SysObject (DalnoLio's StartupBase) when the window names none.
    /// </summary>
    public static class FreeCodeFieldLib
    {
        /// <summary>
        /// The free-code rows of the voucher code (ma_dm, caption, caption2, width, status, carry ...).
        /// </summary>
        public static DataTable GetFreeCodeInfo(string ma_ct)
        {
            return SmVoucherLib.FreeCodeFieldLib.GetFreeCodeInfo(StartupBase.SysObj, ma_ct);
        }

        public static void InitFreeCodeField(DataPresenterBase grid, string ma_ct, int n)
        {
            SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, grid, ma_ct, n);
        }

        public static void InitFreeCodeField(SysObject sysObj, DataPresenterBase grid, string ma_ct, int n)
        {
            SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(sysObj, grid, ma_ct, n);
        }

        public static void CarryFreeCodeFields(string ma_ct, DataView lines, DataRow newRow, int n)
        {
            SmVoucherLib.FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, ma_ct, lines, newRow, n);
        }

        public static void CarryFreeCodeFields(SysObject sysObj, string ma_ct, DataView lines, DataRow newRow, int n)
        {
            SmVoucherLib.FreeCodeFieldLib.CarryFreeCodeFields(sysObj, ma_ct, lines, newRow, n);
        }
    }
}
