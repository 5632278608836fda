/*
 * Stores files and report files in SQL Server tables (dmfile and dmbc), using MD5 hashes to skip
 * unchanged content, and runs SQL script files split at GO lines. All commands share one static
 * connection, created lazily from SettingInfo.ConnectString and reopened whenever it is not open.
 * UpdateFile and UpdateReport read the whole file into memory and hash it before querying. They
 * report their outcome through integer codes rather than exceptions, while database and file
 * errors still throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace UpdateNew
{
    public class Ult
    {
        /// <summary>
        /// The connection is created once, so later changes to SettingInfo.ConnectString have no
        /// effect on it.
        /// </summary>
        private static SqlConnection _conn = null;
        private static SqlConnection Connection
        {
            get
            {
                if (_conn == null)
                {
                    _conn = new SqlConnection(SettingInfo.ConnectString);
                }
                if (_conn.State != ConnectionState.Open)
                {
                    _conn.Open();
                }
                return _conn;
            }
        }

        /// <summary>
        /// Updates the file.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="file_name">Name of the file.</param>
        /// <returns></returns>
        public static int UpdateFile(string path, string file_name)
        {
            // Returns -2 if any stored row for this path and name has the same hash, and otherwise
            // the number of rows updated. If no row exists, it inserts one and returns -1, or -3
            // if the insert affected no rows.
            if (path == "") path = ".";
            string hash_code = GetMD5HashFromFile(file_name);
            byte[] bin = ReadBinFileToBytes(file_name);
            SqlCommand select = new SqlCommand();
            select.CommandTimeout = 6000;
            select.Connection = Connection;
            select.CommandText = "SELECT hash_code FROM dmfile WHERE path = @path AND file_name = @file_name;";
            select.Parameters.Add("@path", SqlDbType.NVarChar).Value = path;
            // Only the file-name part is stored; the folder is kept separately in path.
            select.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = Path.GetFileName(file_name);
            int _ret = -1;

            DataSet ds = new DataSet();
            SqlDataAdapter adap = new SqlDataAdapter(select);
            adap.Fill(ds);
            if (ds.Tables[0].Rows.Count > 0)
            {
                //check version
                foreach (DataRow r in ds.Tables[0].Rows) // Loop over rows.
                {
                    string hash = r[0].ToString().Trim();
                    // A single matching hash among several rows is enough to skip the write.
                    if (hash == hash_code) return -2;
                }
                _ret = 1;
            }
            // _ret becomes 1 only when rows exist, so this branch updates every row for the path
            // and name.
            if (_ret > 0)
            {
                #region Update
                SqlCommand up = new SqlCommand();
                up.Connection = Connection;
                up.CommandTimeout = 6000;
                up.CommandText = "UPDATE [dmfile] SET [hash_code] = @hash_code,[file_contain] = @file_contain,[date_time] = @date_time,[host] = @host WHERE path = @path AND file_name = @file_name;";
                up.Parameters.Add("@path", SqlDbType.NVarChar).Value = path;
                up.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = Path.GetFileName(file_name);
                up.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
                up.Parameters.Add("@file_contain", SqlDbType.Image).Value = bin;
                // SmallDateTime keeps only minute precision.
                up.Parameters.Add("@date_time", SqlDbType.SmallDateTime).Value = DateTime.Now;
                up.Parameters.Add("@host", SqlDbType.NVarChar).Value = Environment.MachineName;
                int count = up.ExecuteNonQuery();
                return count;
                #endregion
            }
            else
            {
                #region INSERT
                SqlCommand insert = new SqlCommand();
                insert.Connection = Connection;
                insert.CommandTimeout = 6000;
                insert.CommandText = "INSERT INTO [dmfile]([start_up],[path],[file_name],[hash_code]" +
                    ",[file_contain],[is_zip],[is_obfuscator],[date_time],[host]) " +
                    "VALUES(@start_up,@path,@file_name,@hash_code,@file_contain,@is_zip,@is_obfuscator,@date_time,@host)";
                insert.Parameters.Add("@start_up", SqlDbType.Int).Value = 0;
                insert.Parameters.Add("@path", SqlDbType.NVarChar).Value = path;
                insert.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = Path.GetFileName(file_name);
                insert.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = hash_code;
                insert.Parameters.Add("@file_contain", SqlDbType.Image).Value = bin;
                insert.Parameters.Add("@is_zip", SqlDbType.Int).Value = 0;
                insert.Parameters.Add("@is_obfuscator", SqlDbType.Int).Value = 0;
                insert.Parameters.Add("@date_time", SqlDbType.SmallDateTime).Value = DateTime.Now;
                insert.Parameters.Add("@host", SqlDbType.NVarChar).Value = Environment.MachineName;
                int c = insert.ExecuteNonQuery();
                if (c > 0) return -1;
                return -3;
                #endregion
            }
        }

        /// <summary>
        /// Updates the report.
        /// </summary>
        /// <param name="file_name">Name of the file.</param>
        /// <returns></returns>
        public static int UpdateReport(string file_name)
        {
            string hash_code = GetMD5HashFromFile(file_name);
            byte[] data = ReadBinFileToBytes(file_name);
            int mau = -1;
            int lang = -1;
            // The tests use upper case, so folder matching ignores case. For example,
            // "...\VND\E\name" gives mau 0 and lang 1, and "\VND\" does not match the "\V\" test.
            if (file_name.ToUpper().Contains("\\VND\\"))
                mau = 0;
            else if (file_name.ToUpper().Contains("\\NT\\"))
                mau = 1;

            if (file_name.ToUpper().Contains("\\V\\"))
                lang = 0;
            else if (file_name.ToUpper().Contains("\\E\\"))
                lang = 1;
            else if (file_name.ToUpper().Contains("\\B\\"))
                lang = 2;

            string _name = Path.GetFileName(file_name);
            // The last five characters are cut off, so an 11-character name keeps its first 6. A
            // name shorter than five characters throws.
            _name = _name.Substring(0, _name.Length - 5);

            SqlCommand _select = new SqlCommand();
            _select.CommandTimeout = 6000;
            _select.Connection = Connection;
            _select.CommandText = "SELECT hash_code, rpt_data FROM dmbc WHERE report LIKE @report AND mau = @mau AND lan = @lan;";
            // The name is used as a LIKE pattern, so % or _ in it act as wildcards.
            _select.Parameters.Add("@report", SqlDbType.VarChar).Value = _name;
            _select.Parameters.Add("@mau", SqlDbType.Int).Value = mau;
            _select.Parameters.Add("@lan", SqlDbType.Int).Value = lang;

            DataSet _ds = new DataSet();
            SqlDataAdapter _adap = new SqlDataAdapter(_select);
            _adap.Fill(_ds);

            //Neu rpt_data is not null and hash_code is common_hash_code => Not Update
            if (_ds.Tables[0].Rows.Count > 0)
            {
                // This returns -1 only when every matching row has both a hash and data, and that
                // hash equals the file's. One stale or empty row lets the update go ahead.
                if (_ds.Tables[0].Rows.Cast<DataRow>().All(r => r[0] != DBNull.Value && r[1] != DBNull.Value && hash_code == r[0].ToString().Trim()))
                {
                    return -1;
                }

            }

            //neu co bao cao
            if (mau != -1 && lang != -1)
            {
                #region Update or Insert
                SqlCommand cmd = new SqlCommand();
                cmd.CommandTimeout = 6000;
                cmd.Connection = Connection;
                cmd.CommandType = CommandType.Text;
                // Every row matching the name pattern, mau and lan is overwritten with the same
                // data.
                cmd.CommandText = "UPDATE dmbc SET rpt_data = @rpt_data, hash_code = @hash_code, host = @host WHERE report LIKE @report AND mau = @mau AND lan=@lan";
                SqlParameter p = new SqlParameter("@rpt_data", SqlDbType.Image);
                p.Value = data;
                cmd.Parameters.Add(p);
                cmd.Parameters.Add("@hash_code", SqlDbType.VarChar).Value = hash_code;
                cmd.Parameters.Add("@report", SqlDbType.VarChar).Value = _name;
                cmd.Parameters.Add("@mau", SqlDbType.Int).Value = mau;
                cmd.Parameters.Add("@lan", SqlDbType.Int).Value = lang;
                cmd.Parameters.Add("@host", SqlDbType.NVarChar).Value = Environment.MachineName;
                int count = cmd.ExecuteNonQuery();
                return count;
                #endregion
            }
            return -2;
        }

        private static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // "x2" gives two lowercase hex digits per byte, so the 16-byte MD5 becomes 32
                // characters, compared with the trimmed stored hash.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }

        private static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            byte[] bytes = null;
            using (FileStream fsBinFile = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader brBinFileReader = new BinaryReader(fsBinFile))
                {
                    // The length is cast to int, so the whole file is read in one call.
                    bytes = brBinFileReader.ReadBytes((int)fsBinFile.Length);

                    brBinFileReader.Close();
                }
                fsBinFile.Close();
            }
            return bytes;
        }

        /// <summary>
        /// Executes the script.
        /// </summary>
        /// <param name="path">Path.</param>
        public static void ExecuteScript(string path)
        {
            string script = File.ReadAllText(path);
            // The script is split on GO lines preceded by a newline. For example, "A\r\nGO\r\nB"
            // gives "A" and "\r\nB". Mixed-case "Go" and a GO on the very first line are not
            // separators.
            string[] arrScript = script.Split(new string[] { "\r\nGO", "\nGO\r\n", "\nGO\n", "\r\ngo", "\ngo\r\n", "\ngo\n" }, StringSplitOptions.RemoveEmptyEntries);
            // A USE statement at the start of any batch rejects the whole script before anything
            // runs. The Vietnamese message says USE database is not allowed.
            if (arrScript.Any(x => x.TrimStart().StartsWith("USE ", StringComparison.OrdinalIgnoreCase)))
                throw new Exception("Không được dùng lệnh USE database");

            foreach (string item in arrScript)
            {
                // Batches run in order and are not wrapped in a transaction. A failing batch
                // throws, leaving later batches unrun and earlier ones applied.
                new SqlCommand(item, Connection) { CommandTimeout = 6000 }.ExecuteNonQuery();
            }
        }
    }
}
