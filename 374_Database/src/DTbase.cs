using System.Data;
using System.Data.SqlClient;

namespace Database
{
    public class DTbase
    {
        private string ConnStr = "";
        private SqlConnection conn = null;
        public DTbase() { }
        public DTbase(string connectionstring) { ConnStr = connectionstring; }
        public string ConnectionString
        {
            get { return ConnStr; }
            set { ConnStr = value; }
        }

        /// <summary>
        /// Each read closes the previous connection and opens a new one. Two reads never give the
        /// same open connection. Returns null when no connection string is set.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                if (conn != null) conn.Close();
                if (ConnStr == "") return null;
                conn = new SqlConnection(ConnStr);
                conn.Open();
                return conn;
            }
        }

        public void ExecuteNonQuery(string text)
        {
            ExecuteNonQuery(new SqlCommand(text));
        }

        public void ExecuteNonQuery(SqlCommand cmd)
        {
            // This null check opens a connection that the next line closes and replaces.
            if (Connection == null) return;
            cmd.Connection = Connection;
            cmd.ExecuteNonQuery();
        }

        public DataSet ReadData(string text)
        {
            return ReadData(new SqlCommand(text));
        }

        public DataSet ReadData(SqlCommand cmd)
        {
            // Returns null instead of an empty DataSet when no connection string is set.
            if (Connection == null) return null;
            cmd.Connection = Connection;
            SqlDataAdapter Sda = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            Sda.Fill(ds);
            return ds;
        }
    }

}
