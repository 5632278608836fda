using System.Data;
using System.Diagnostics;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// Marks the posting of the current v4 voucher (the window's Post runs the posting procedure
    /// between Posting and Posted): each step goes to the program log with the voucher's stt_rec
    /// and code, Posted with the time the posting took. The v4 twin of SmVoucherLib.VoucherAction.
    /// </summary>
    public static class VoucherAction
    {
        private static readonly Stopwatch watch = new Stopwatch();

        public static void Posting()
        {
            watch.Reset();
            watch.Start();
            Write("Posting", "");
        }

        public static void Posted()
        {
            watch.Stop();
            Write("Posted", string.Format(" ms={0}", watch.ElapsedMilliseconds));
        }

        private static void Write(string step, string more)
        {
            if (StartupBase.SysObj == null) return;
            string stt_rec = "";
            DataSet ds = StartUpTrans.DsTrans;
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].DefaultView.Count > 0 && ds.Tables[0].Columns.Contains("stt_rec"))
                stt_rec = ds.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            StartupBase.SysObj.WriteLog("PostLog", string.Format("{0} stt_rec={1} ma_ct={2} user_id={3}{4}",
                step, stt_rec, (StartupBase.Ma_ct ?? "").Trim(), StartUpTrans.M_User_Id, more));
        }
    }
}
