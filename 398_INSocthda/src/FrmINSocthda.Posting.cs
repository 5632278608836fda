/*
 * Posts the current voucher through stored procedures and then triggers a recalculation keyed by
 * codes from its detail lines. Post brackets the database call with VoucherAction.Posting and
 * Posted, and between them runs UpdateStatusHd, which uses Getma_hd to gather codes from the
 * detail table of StartUpTrans.DsTrans. CreatePT1 sends the first row of a given table to a
 * separate procedure, and CheckKhHddt queries by customer code and the system's unit code. All
 * commands run through the shared Sql helper.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Data;
using System.Data.SqlClient;

using SmErrorLib;
using JalroTra;
using SmVoucherLib;
using System.Windows.Markup;
using Infragistics.Controls.Grids;
using Infragistics.Windows.Editors;


using Infragistics.Windows.Ribbon;
using System.Windows.Forms;
using Infragistics.Controls.Charts;


namespace INSocthda
{
    public partial class FrmINSocthda : FormTrans
    {


        private void CreatePT1(DataTable dt)
        {
            try
            {
                // An empty table means nothing to send; only row 0 is ever read, so any further
                // rows are ignored.
                if (dt.Rows.Count == 0) return;
                SqlCommand ssql;
                ssql = new SqlCommand("exec [dbo].[INSOCTHDA-CREATEPT1] @Stt_rec, @Stt_recPT, @ma_qs, @so_ct, @ma_nt, @ty_gia, @ty_giaf, @nguoinop, @lydonop, @ma_gd, @ma_ct, @tk_no, @tk_co, @t_tt_nt");
                ssql.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = dt.Rows[0]["stt_rec"];
                ssql.Parameters.Add("@Stt_recPT", SqlDbType.VarChar).Value = dt.Rows[0]["stt_recPT"];
                ssql.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = dt.Rows[0]["ma_qs"];
                ssql.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = dt.Rows[0]["so_ct"];
                ssql.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = dt.Rows[0]["ma_nt"];
                ssql.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = dt.Rows[0]["ty_gia"];
                ssql.Parameters.Add("@ty_giaf", SqlDbType.Decimal).Value = dt.Rows[0]["ty_giaf"];
                ssql.Parameters.Add("@nguoinop", SqlDbType.NVarChar).Value = dt.Rows[0]["nguoinop"];
                ssql.Parameters.Add("@lydonop", SqlDbType.NVarChar).Value = dt.Rows[0]["lydonop"];
                ssql.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = dt.Rows[0]["ma_gd"];
                ssql.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = dt.Rows[0]["ma_ct"];
                ssql.Parameters.Add("@tk_no", SqlDbType.Char).Value = dt.Rows[0]["tk_no"];
                ssql.Parameters.Add("@tk_co", SqlDbType.Char).Value = dt.Rows[0]["tk_co"];
                // t_tien_tt is turned into a string and parsed, so a DBNull or non-numeric value
                // throws here and ends in the catch below.
                ssql.Parameters.Add("@t_tt_nt", SqlDbType.Decimal).Value = decimal.Parse(dt.Rows[0]["t_tien_tt"].ToString());
                Sql.ExcuteNonQuery(ssql);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller cannot tell whether the procedure
                // ran.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Post(int ispostck)
        {
            VoucherAction.Posting();            
            var ssql = "exec [dbo].{0} @stt_rec,0,@IsHasPT1";       
            // The third entry of Post_store, when present, replaces the procedure name in the
            // template; a null or two-entry array falls back to [SOCTHDA-Post].
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                ssql = string.Format(ssql, StartUpTrans.Post_store[2]);
            else
                ssql = string.Format(ssql, "[SOCTHDA-Post]");
            SqlCommand sql = new SqlCommand(ssql);                
            // The key comes from the first visible row of the master table; an empty view throws
            // here before anything is sent.
            sql.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            sql.Parameters.Add("@IsHasPT1", SqlDbType.Int).Value = ispostck;
            Sql.ExcuteNonQuery(sql);
            // Runs after the post procedure has executed and before Posted is signalled.
            UpdateStatusHd();
            VoucherAction.Posted();
        }
                
        private void UpdateStatusHd()
        {
            var ma_hd = Getma_hd(StartUpTrans.DsTrans);
            SqlCommand sql = new SqlCommand(@"exec [dbo].[SOHDKB1_AutoRecal] @ma_hd");
            sql.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = ma_hd;
            Sql.ExcuteNonQuery(sql);
        }

        private string Getma_hd(DataSet ds)
        {
            // Reads ma_hd_i from every visible row of table 1, trimmed; blanks are dropped and
            // duplicates removed, so rows "A ", "B", "" and "A" give "A,B", and no codes give "".
            var lst = from DataRow r in ds.Tables[1].DefaultView.ToTable().Rows select r["ma_hd_i"].ToString().Trim();
            var list = lst.Where(x => x != "").Distinct();
            if (list.Count() == 0) return "";
            else return string.Join(",", list.ToArray());
        }

        private DataSet CheckKhHddt(string ma_kh)
        {
            var query =
                "Exec CheckKhHddt @ma_kh, @ma_dvcs";
                SqlCommand ssql = new SqlCommand(query);
                // A null customer code is sent as DBNull, while the unit code is taken from the
                // system object and trimmed.
                ssql.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = (object)ma_kh ?? DBNull.Value;
                ssql.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim();
                DataSet ds = Sql.ExcuteReader(ssql);
            return ds;
        }

    }
}
