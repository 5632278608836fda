using System;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using SmVoucherLib;

namespace COSXLT.COCTDC1
{
    /// <summary>
    /// Startup of the receipt lookup: reads the menu command and opens FrmINCTPXE_LocPN, whose
    /// search runs through LoadPN and whose matches are browsed in FormView.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public override void Run()
        {
            StartupBase.Namespace = "COSXLT.COCTDC1";
            StartUpTrans.CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);

            FrmINCTPXE_LocPN frm = new FrmINCTPXE_LocPN();
            if (StartUpTrans.CommandInfo != null)
                frm.Title = StartUpTrans.CommandInfo[StartUpTrans.M_LAN.Equals("V") ? "bar" : "bar2"].ToString().Trim();
            frm.ShowDialog();
        }

        /// <summary>
        /// Loads the PNA receipts whose header matches filterPH (raw SQL text built by the lookup,
        /// which doubles quotes): table 0 the headers, table 1 their lines. On error the exception
        /// is logged and an empty DataSet is returned.
        /// </summary>
        public static DataSet LoadPN(string filterPH)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCommand cmd = new SqlCommand("exec LoadVoucher @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "PNA";
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filterPH;
                cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                cmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = 0;
                ds = DataProvider.FillCommand(StartupBase.SysObj, cmd);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return ds;
        }
    }
}
