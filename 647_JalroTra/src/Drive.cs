/*
 * Keeps local files in step with file content stored in SQL Server under a string id, through the
 * stored procedures DriveUpload, DriveHashCode and DriveContent. Upload and Download first compare
 * the MD5 hash of the local file with the stored hash and return 1 when they match, so unchanged
 * content is not transferred again. A return of 0 means a transfer was made, -1 a missing local
 * file on upload, and -2 no stored content on download.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using SmErrorLib;
using System.Diagnostics;

namespace JalroTra
{
    public class Drive
    {
        public static void OpenFile(string filename)
        {
            if (!System.IO.File.Exists(filename))
                return;
            Process.Start(filename);
        }

        /// <summary>
        /// Reads the whole file into memory and sends it together with its hash and the user_id
        /// from the first row of StartupBase.SysObj.UserInfo.
        /// </summary>
        public static int Upload(string id, string filename)
        {
            if (!System.IO.File.Exists(filename)) return -1;
            SqlCommand cmd = new SqlCommand("DriveUpload");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 6000000;
            string hash = ControlLib.ControlFunction.GetMD5HashFromFile(filename);
            string dh = GetHashCode(id);
            if (dh == hash) return 1;
            cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;
            cmd.Parameters.Add("@Hash", SqlDbType.VarChar).Value = hash;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd.Parameters.Add("@Content", SqlDbType.Image).Value = System.IO.File.ReadAllBytes(filename);
            Sql.ExcuteNonQuery(cmd);
            return 0;
        }
        /// <summary>
        /// A missing file is fetched directly; a file whose hash differs is deleted and then
        /// rewritten from the stored content.
        /// </summary>
        public static int Download(string id, string filename)
        {
            if (!System.IO.File.Exists(filename))
                return DownloadFile(id, filename);
            string hash = ControlLib.ControlFunction.GetMD5HashFromFile(filename);
            string dh = GetHashCode(id);
            if (hash == dh) return 1;
            System.IO.File.Delete(filename);
            return DownloadFile(id, filename);
        }

        public static string GetHashCode(string id)
        {
            SqlCommand cmd = new SqlCommand("DriveHashCode");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 6000000;
            cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;
            object hash = Sql.ExcuteScalar(cmd);
            // No stored hash yields an empty string; the result is trimmed because Upload and
            // Download compare it with the local hash by exact string equality.
            if (hash == null || hash == DBNull.Value)
                return "";
            return hash.ToString().Trim();
        }

        static int DownloadFile(string id, string filename)
        {
            SqlCommand cmd = new SqlCommand("DriveContent");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 6000000;
            cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;
            object content = Sql.ExcuteScalar(cmd);
            if (content == null || content == DBNull.Value)
                return -2;
            byte[] bytes = (byte[])content;
            System.IO.File.WriteAllBytes(filename, bytes);
            return 0;
        }
    }
}
