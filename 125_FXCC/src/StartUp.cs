/*
 * Declares StartUp as a SmVoucherLib.StartUpTrans subclass holding the static state the browse
 * handlers share. This covers the dmcc table and view names, the ma_cc_me key, the main and five
 * sub-browse references, and the busy flag, key, title and last saved row used by showWindow.
 */
using System.Data;
using System.Data.SqlClient;

namespace FXCC
{
    public partial class StartUp : SmVoucherLib.StartUpTrans
    {
        public StartUp()
        { }

        public static string sqlTableName = "dmcc";
        public static string sqlTableCTName = "ctdmcc";
        public static string sqlTableCTCTName = "ctctcc";
        public static string sqlTableCTBPName = "ctbpcc";
        public static string sqlTableView = "v_dmcc";

        public static string SqlTableKey = "ma_cc_me";
        public static string SqlTableObjectName = "ten_tk0";
        public static string ma_cc_me_old = string.Empty;

        public static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowseDccc = null;
        public static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowseTamdung = null;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowseGiamcc = null;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowseHongcc = null;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowseThoicc = null;

        public static string TableName;
        public static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;

        /// <summary>
        /// None means idle; Xem, Sua, Them, Copy, DoiMa and Xoa return early unless it is None.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static DataRow LastEditRow = null;
        public static DataTable TableFields = null;
        /// <summary>
        /// Default width for PadLeftSo_ct; Run replaces it with the so_ct column length.
        /// </summary>
        public static int So_ctLength = 12;
    }
}
