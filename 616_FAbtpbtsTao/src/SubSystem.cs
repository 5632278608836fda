using System.Data;
using System.Data.SqlClient;
using DevExpress.XtraReports.UI;
using SysLib;

namespace FAbtpbts_Tao
{
    /// <summary>
    /// The voucher print of FrmIn: the unit's heading row and the filling of the voucher form.
    /// </summary>
    static class SubSystem
    {
        /// <summary>The unit's row in dmdvcs (its name and address head the voucher).</summary>
        public static DataTable GetDmdvcsInfo(string ma_dvcs, SysObject sysObj)
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmdvcs WHERE ma_dvcs = @ma_dvcs");
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim();
            return sysObj.ExcuteReader(cmd).Tables[0];
        }

        /// <summary>
        /// Gives the voucher form its data: one row each of the master (tbMaster), the detail
        /// (tbDetail) and the unit (tbDvcs).
        /// </summary>
        public static void InPhieu(XtraReport report, DataRow drM, DataRow drCt, DataRow drDvcs)
        {
            DataSet data = new DataSet();
            data.Tables.Add(OneRow(drM, "tbMaster"));
            data.Tables.Add(OneRow(drCt, "tbDetail"));
            data.Tables.Add(OneRow(drDvcs, "tbDvcs"));
            report.DataSource = data;
        }

        private static DataTable OneRow(DataRow row, string name)
        {
            DataTable table = row.Table.Clone();
            table.TableName = name;
            table.ImportRow(row);
            return table;
        }
    }
}
