// Written for the build: GetTableShow, which StartUp (a partial class) calls, stands in no part.
// It is the twin module's (141_COHDMTH1 StartUp.GetTableShow), which COHDTH1 calls the same way.
using LorlaNor;

namespace COHDTH1
{
    public partial class StartUp
    {
        /// <summary>
        /// Each browse option holds two column lists separated by '|': index 0 is for the summary
        /// grid and index 1 for the detail grid. Report kind 0 uses the "1" option and any other
        /// kind uses the "2" option. Side "1" drops the credit columns and "2" the debit columns.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool detail, string ghi_no_co)
        {
            string tableShow = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    tableShow = (mau_bc != 0 ? CommandInfo["Vbrowse2"]
                                : CommandInfo["Vbrowse1"]).ToString().Split('|')[detail ? 1 : 0]; break;
                default:
                    tableShow = (mau_bc == 0 ? CommandInfo["Ebrowse1"]
                                : CommandInfo["Ebrowse2"]).ToString().Split('|')[detail ? 1 : 0]; break;
            }

            switch (ghi_no_co)
            {
                case "1":
                    tableShow = BrowseHelper.RemoveFields(tableShow, "ps_co;ps_co_nt".Split(';')); break;
                case "2":
                    tableShow = BrowseHelper.RemoveFields(tableShow, "ps_no;ps_no_nt".Split(';')); break;
            }
            return tableShow;
        }
    }
}
