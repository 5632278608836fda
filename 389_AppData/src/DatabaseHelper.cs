/*
 * Runs SQL against a SQL Server database through one shared static connection, and stores script
 * files in that database keyed by name and an MD5 hash so that unchanged files are skipped. The
 * connection string is read from a file once and cached, and every command reuses the same
 * connection, which is opened on demand. CheckFileVersion sends each file to UpsertFile or
 * SaveFileRecord depending on how its path ends, and turns their integer codes into a message.
 * Both of those methods hash the file with GetFileMd5 and read its raw bytes with GetScriptByte
 * before they query and write.
 */
using System;
using System.Linq;
using System.Text;
using System.Data; using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Windows; 

namespace App.Data {
    class DatabaseHelper {
        /// <summary>
        /// Cache for the connection string; while it is null or empty, every access reads the file
        /// again.
        /// </summary>
        static string connectionString;
        /// <summary>
        /// Single connection shared by every command in the class; nothing here closes it.
        /// </summary>
        static SqlConnection connection;
        internal static string ConnectionString {
            get {
                if (string.IsNullOrEmpty(connectionString)) {
                    // The whole text of the file becomes the connection string, and any read error
                    // reaches the caller.
                    connectionString = System.IO.File.ReadAllText(ResourceStringLookup.GetString(1052));
                }
                return connectionString;
            }
        }



        /// <summary>
        /// The connection is created on first use, and each access opens it again if its state is
        /// anything other than Open.
        /// </summary>
        static SqlConnection Connection {
            get {
                if (connection == null) {
                    connection = new SqlConnection(ConnectionString);
                }
                if (connection.State != ConnectionState.Open) {
                    connection.Open();
                }
                return connection;
            }
        }


        /// <summary>
        /// Batches run one after another with no transaction, so if one batch throws, the ones
        /// before it have already executed and the ones after it never run.
        /// </summary>
        public static void ExecuteBatches(string scriptPath) {
            string all = System.IO.File.ReadAllText(scriptPath);
            // Separators match only when a line holds nothing but the marker and is wrapped in
            // CRLF (a marker on the last line needs only the leading CRLF), so LF-only files stay
            // one batch; empty pieces are dropped.
            string[] separators = new string[] { "\r\nGO\r\n", "\r\nGO-\r\n", ResourceStringLookup.GetString(1087), ResourceStringLookup.GetString(1096), ResourceStringLookup.GetString(1105), ResourceStringLookup.GetString(1116) };
            // A script ending in "...\r\nGO" matches the first separator without its trailing
            // CRLF, so one is appended and the final marker is split off instead of staying inside
            // the last batch.
            if (separators.Any(s => s.Length > 2 && s.EndsWith("\r\n") && all.EndsWith(s.Substring(0, s.Length - 2)))) {
                all += "\r\n";
            }
            string[] commands = all.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            // This is a case-sensitive substring test on each batch's whole text, so ".LDF"
            // passes, and the whole script is rejected before any batch runs.
            if (commands.Any(x => x.Contains(".ldf"))) {
                throw new Exception("Script File Cannot Backup For Logs.");
            }
            foreach (string command in commands) {
                SqlCommand comm = new SqlCommand(command, Connection);
                // CommandTimeout is in seconds, so 6000 allows 100 minutes per batch.
                comm.CommandTimeout = 6000;
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true when the shared connection can be created and opened; a successful test
        /// leaves it open for later calls.
        /// </summary>
        public static bool CanConnect() {
            try {
                var test = Connection;
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新数据ByUpdate 不需要 返回dataset
        /// </summary>
        public static void ExecuteCommand(string sql) {
            // The affected-row count is not used, and SQL errors reach the caller.
            SqlCommand comm = new SqlCommand(sql, Connection);
            comm.CommandTimeout = 6000;
            int rc = comm.ExecuteNonQuery();
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        internal static DataSet QueryDataSet(string sql) {
            // Each result set the query returns becomes one table in the DataSet.
            SqlCommand comm = new SqlCommand(sql, Connection);
            comm.CommandTimeout = 6000;
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(comm);
            int rc = da.Fill(ds);
            return ds;
        }



        #region 脚本更新或插入数据库
        /// <summary>
        /// 返回处理结果信息
        /// </summary>
        public static string CheckFileVersion(string id, string filePath, string rootPath) {
            // The path is made absolute first, so the rootPath prefix can be replaced even when
            // filePath is relative.
            string relativePath = Path.GetFullPath(filePath);
            relativePath = relativePath.Replace(string.Concat(rootPath, ResourceStringLookup.GetString(870)), ResourceStringLookup.GetString(1192));

            string result = "";
            // The test uses the directory of the unmodified filePath; a match returns an empty
            // string and nothing is written.
            if (string.Equals(Path.GetDirectoryName(filePath), ResourceStringLookup.GetString(1008))) {
                return "";
            }
            result = ResourceStringLookup.GetString(686);

            // Paths ending in "table" (case ignored) are upserted by group and level; all other
            // paths are saved by relative path and file name.
            if (relativePath.EndsWith("table", StringComparison.OrdinalIgnoreCase)) {
                var rs = UpsertFile(filePath);
                switch (rs) {
                    // UpsertFile returns -1 for an unchanged file, -2 when group or level is
                    // missing, and otherwise the number of rows it updated.
                    case -1: return "";
                    case -2: result = ResourceStringLookup.GetString(1212);
                        break;
                    default:
                        result = string.Format("The TableId of {0} is already added to the Client's WelretraSys Database. Insert clientcopy is done!", rs);
                        break;
                }
            } else {
                var rs = SaveFileRecord(relativePath, filePath);
                switch (rs) {
                    // SaveFileRecord returns -1 for a new inserted record, -2 for an unchanged
                    // file, -3 for a failed insert, and otherwise the number of rows it updated.
                    case -1: result = string.Format("The URL of {0} has been update to the Client's WelretraSys Database!", rs);
                        break;
                    case -2: return "";
                    case -3:
                        result = ResourceStringLookup.GetString(1323);
                        break;
                    default:
                        result = string.Format("The TableId of {0} is already added to the Client's WelretraSys Database. Insert clientcopy is done!", rs);
                        break;
                }
            }
            return result;

        }
        /// <summary>
        ///  -1 表示插入成功，-2 表示文件未变化，-3 表示插入失败
        /// </summary>
        public static int SaveFileRecord(string name, string filePath) {
            if (string.Equals(name, "")) {
                name = ResourceStringLookup.GetString(1192);
            }
            // 32 uppercase hex characters, compared below against the stored value.
            string hash = GetFileMd5(filePath);
            byte[] bs = GetScriptByte(filePath);





            SqlCommand comm = new SqlCommand();
            comm.CommandTimeout = 6000;
            comm.Connection = Connection;
            comm.CommandText = ResourceStringLookup.GetString(1350);
            comm.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1514), SqlDbType.NVarChar)).Value = name;
            comm.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1525), SqlDbType.NVarChar)).Value = Path.GetFileName(filePath);
            int index = -1;
            DataSet da = new DataSet();
            SqlDataAdapter data = new SqlDataAdapter(comm);
            int param = data.Fill(da);
            if (da.Tables[0].Rows.Count > 0) {
                foreach (System.Data.DataRow datarow in da.Tables[0].Rows) {
                    // The stored value is trimmed but compared case-sensitively, so it only
                    // matches a hash stored in uppercase.
                    string check = datarow[0].ToString().Trim();
                    if (string.Equals(check, hash)) {
                        index = -2;
                        return index;
                    }
                }
                index = 1;
            }
            // index is positive only when rows exist and none carries the current hash.
            if (index > 0) {

                SqlCommand temp = new SqlCommand();
                temp.Connection = Connection;
                temp.CommandTimeout = 6000;
                temp.CommandText = ResourceStringLookup.GetString(1546);
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1514), SqlDbType.NVarChar)).Value = name;
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1525), SqlDbType.NVarChar)).Value = Path.GetFileName(filePath);
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1884), SqlDbType.NVarChar)).Value = hash;
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1905), SqlDbType.Image)).Value = bs;
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1932), SqlDbType.SmallDateTime)).Value = DateTime.Now;
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1953), SqlDbType.NVarChar)).Value = Environment.UserName;

                // The affected-row count is returned as is, even when it is 0, and
                // CheckFileVersion reports it through its default branch.
                int rs1 = temp.ExecuteNonQuery();
                return rs1;
            } else {
                SqlCommand comm1 = new SqlCommand();
                comm1.Connection = Connection;
                comm1.CommandTimeout = 6000;
                comm1.CommandText = ResourceStringLookup.GetString(1964);
                comm1.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(2410), SqlDbType.Int)).Value = 0;
                comm1.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1514), SqlDbType.NVarChar)).Value = name;
                comm1.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1525), SqlDbType.NVarChar)).Value = Path.GetFileName(filePath);
                comm1.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1884), SqlDbType.NVarChar)).Value = hash;
                comm1.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1905), SqlDbType.Image)).Value = bs;
                comm1.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(2429), SqlDbType.Int)).Value = 0;
                comm1.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(2444), SqlDbType.Int)).Value = 0;
                comm1.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1932), SqlDbType.SmallDateTime)).Value = DateTime.Now;
                comm1.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1953), SqlDbType.NVarChar)).Value = Environment.UserName;
                int rs = comm1.ExecuteNonQuery();
                // A zero row count from the insert becomes -3.
                if (rs > 0) {
                    return -1;
                }
                return -3;
            }
        }
        /// <summary>
        /// 当插入为表数据情况才UPDATE
        /// </summary>
        public static int UpsertFile(string filePath) {
            string hash = GetFileMd5(filePath);
            byte[] bs = GetScriptByte(filePath);
            int group = -1;
            int level = -1;
            // The path is lowercased first, so these tests only match lowercase lookup strings,
            // and the first match sets the value.
            if (filePath.ToLower().Contains(ResourceStringLookup.GetString(2473))) {
                group = 0;
            } else if (filePath.ToLower().Contains(ResourceStringLookup.GetString(2484))) {
                group = 1;
            }
            if (filePath.ToLower().Contains(ResourceStringLookup.GetString(2493))) {
                level = 0;
            } else if (filePath.ToLower().Contains(ResourceStringLookup.GetString(2500))) {
                level = 1;
            } else if (filePath.ToLower().Contains(ResourceStringLookup.GetString(2507))) {
                level = 2;
            }

            string uv = Path.GetFileName(filePath);
            // The last five characters are dropped, so a 12-character name keeps its first 7;
            // names shorter than five characters throw ArgumentOutOfRangeException.
            uv = uv.Substring(0, uv.Length - 5);
            SqlCommand comm = new SqlCommand();
            comm.CommandTimeout = 6000;
            comm.Connection = Connection;
            comm.CommandText = ResourceStringLookup.GetString(2514);
            comm.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(2702), SqlDbType.VarChar)).Value = uv;
            comm.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(2717), SqlDbType.Int)).Value = group;
            comm.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(2726), SqlDbType.Int)).Value = level;
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(comm);
            da.Fill(ds);
            // With no rows the skip is not taken, because All would be true on an empty set.
            if (ds.Tables[0].Rows.Count > 0) {
                if (ds.Tables[0].Rows.Cast<DataRow>().All(row => {
                    // A row with a null in either column counts as changed, so the file gets
                    // written.
                    if (row[0] != DBNull.Value) {
                        if (row[1] != DBNull.Value) {
                            return string.Equals(hash, row[0].ToString().Trim());
                        }
                    }
                    return false;
                })) {
                    return -1;
                }
            }

            // The query above still runs with -1 values, but writing needs both group and level.
            if (group != -1 && level != -1) {
                SqlCommand temp = new SqlCommand();
                temp.CommandTimeout = 6000;
                temp.Connection = Connection;
                temp.CommandText = ResourceStringLookup.GetString(2735);
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(2993), SqlDbType.Image)).Value = bs;
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1884), SqlDbType.VarChar)).Value = hash;
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(2702), SqlDbType.VarChar)).Value = uv;
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(2717), SqlDbType.Int)).Value = group;
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(2726), SqlDbType.Int)).Value = level;
                temp.Parameters.Add(new SqlParameter(ResourceStringLookup.GetString(1953), SqlDbType.NVarChar)).Value = Environment.UserName;
                // This can be 0 when no stored row matches, and CheckFileVersion then reports it
                // through its default message.
                int rs1 = temp.ExecuteNonQuery();
                return rs1;
            }
            return -2;


        }
        /// <summary>
        /// 获取Table脚本文件的MD5
        /// </summary>
        static string GetFileMd5(string filePath) {
            FileStream fs = new System.IO.FileStream(filePath, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] b = md5.ComputeHash(fs);
            fs.Close();
            StringBuilder bd = new StringBuilder();
            for (int i = 0; i < b.Length; i++) {
                bd.Append(b[i].ToString("X2"));

            }
            return bd.ToString();
        }


        /// <summary>
        /// 读取脚本文件字节
        /// </summary>
        static byte[] GetScriptByte(string wej) {
            byte[] buffur = null;
            FileStream fs = new System.IO.FileStream(wej, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            // The cast to int limits files to int range, and ReadBytes returns fewer bytes if the
            // stream ends early.
            buffur = br.ReadBytes((int)fs.Length);
            br.Close();
            return buffur;
        }
        #endregion


    }
}
