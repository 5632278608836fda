using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// Number checks of the invoice notices (SOCTQL3): ma_qs, so1 and so2 are ';'-joined lists, one
    /// entry per grid row, and statuses a ';'-joined list of notice states (status of m_phdbf).
    /// A row whose range so1..so2 overlaps a line (ma_qs, tu..den of m_ctdbf) of another notice in one
    /// of those states is reported; no such row gives an empty DataSet. The reply: table 0 the
    /// status, table 1 the series serial (dmqs.so_seri), table 2 the 1-based row, table 3 the state
    /// name (ten_tthd, from the posting statuses).
    /// </summary>
    public partial class StartUpTrans
    {
        /// <summary>
        /// Status 3 when a number of the row is already used by another notice of the states.
        /// </summary>
        public static DataSet CheckQS(string ma_qs, string ngay_ct, int user_id, string so1, string so2, string statuses)
        {
            return CheckNotice(ma_qs, so1, so2, statuses, 3);
        }

        /// <summary>
        /// Status 1 when a number of the row is in another notice of the states.
        /// </summary>
        public static DataSet CheckQS(string ma_qs, string so1, string so2, string statuses)
        {
            return CheckNotice(ma_qs, so1, so2, statuses, 1);
        }

        /// <summary>
        /// Status 1 when a number of the row is in another notice of the states.
        /// </summary>
        public static DataSet CheckQS3(string ma_qs, string so1, string so2, string statuses)
        {
            return CheckNotice(ma_qs, so1, so2, statuses, 1);
        }

        private static DataSet CheckNotice(string ma_qs, string so1, string so2, string statuses, int status)
        {
            DataSet result = new DataSet();
            string[] qs = (ma_qs ?? string.Empty).Split(';');
            string[] tu = (so1 ?? string.Empty).Split(';');
            string[] den = (so2 ?? string.Empty).Split(';');
            string[] st = (statuses ?? string.Empty).Split(';').Select(x => x.Trim()).Where(x => x != "").ToArray();
            if (DmctInfo == null || st.Length == 0) return result;
            string phdbf = DmctInfo["m_phdbf"].ToString().Trim();
            string ctdbf = DmctInfo["m_ctdbf"].ToString().Split(';')[0].Trim();
            string stt_rec = string.Empty;
            if (DsTrans != null && DsTrans.Tables.Count > 0 && DsTrans.Tables[0].DefaultView.Count > 0)
                stt_rec = DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();

            for (int i = 0; i < qs.Length; i++)
            {
                decimal a, b;
                if (qs[i].Trim() == "" || i >= tu.Length || i >= den.Length) continue;
                if (!decimal.TryParse(tu[i], out a) || !decimal.TryParse(den[i], out b)) continue;

                SqlCommand cmd = new SqlCommand();
                string inList = string.Join(", ", st.Select((x, k) => "@st" + k));
                cmd.CommandText = "SELECT TOP 1 p.status, q.so_seri FROM [" + ctdbf + "] c JOIN [" + phdbf + "] p ON p.stt_rec = c.stt_rec"
                    + " LEFT JOIN dmqs q ON q.ma_qs = c.ma_qs"
                    + " WHERE c.ma_qs = @ma_qs AND c.tu <= @den AND c.den >= @tu AND p.stt_rec <> @stt_rec AND p.status IN (" + inList + ")";
                cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = qs[i].Trim();
                cmd.Parameters.Add("@tu", SqlDbType.Decimal).Value = a;
                cmd.Parameters.Add("@den", SqlDbType.Decimal).Value = b;
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                for (int k = 0; k < st.Length; k++)
                    cmd.Parameters.Add("@st" + k, SqlDbType.VarChar).Value = st[k];
                DataSet ds = Sql.ExcuteReader(cmd);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) continue;

                DataRow found = ds.Tables[0].Rows[0];
                string seri = found["so_seri"] == DBNull.Value ? qs[i].Trim() : found["so_seri"].ToString().Trim();
                string ten = string.Empty;
                if (tbStatus != null)
                {
                    DataRow[] post = tbStatus.Select("ma_post = '" + found["status"].ToString().Trim().Replace("'", "''") + "'");
                    if (post.Length > 0) ten = post[0]["ten_post"].ToString();
                }
                result.Tables.Add(OneValue("status", typeof(int), status));
                result.Tables.Add(OneValue("so_seri", typeof(string), seri));
                result.Tables.Add(OneValue("row", typeof(int), i + 1));
                result.Tables.Add(OneValue("ten_tthd", typeof(string), ten));
                return result;
            }
            return result;
        }

        private static DataTable OneValue(string column, Type type, object value)
        {
            DataTable t = new DataTable(column);
            t.Columns.Add(column, type);
            t.Rows.Add(value);
            return t;
        }
    }
}
