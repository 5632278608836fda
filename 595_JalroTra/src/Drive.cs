/*
 * Stores files in the database through stored procedures, using hashes to skip transfers when the
 * local file already matches the stored copy. Upload and Download both fetch the stored hash with
 * GetHashCode and compare it with ControlFunction's MD5 of the local file, transferring content
 * only on a mismatch. They return 0 after a transfer and 1 when the hashes matched. Upload returns
 * -1 for a missing local file, and Download returns -2 when the database has no content.
 */
using System.IO;
using System.Data;
using System.Data.SqlClient;
using JalroTra.ControlLib;

namespace JalroTra
{
    public class Drive
    {
        public static void OpenFile(string filename)
        {
            if (!File.Exists(filename)) return;
            // Opens the file with its associated program through the shell; a missing file is
            // ignored.
            System.Diagnostics.Process.Start(filename);
        }

        public static int Upload(string id, string filename)
        {
            if (!File.Exists(filename)) return -1;
            SqlCommand sqlCommand = new SqlCommand("DriveUpload");
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandTimeout = 6000000;
            string hash = ControlFunction.GetMD5HashFromFile(filename);
            string hashInDb = GetHashCode(id);
            // Matching hashes end the upload before the file is read into memory.
            if (hashInDb == hash) return 1;
            sqlCommand.Parameters.Add("@Id", System.Data.SqlDbType.VarChar).Value = id;
            sqlCommand.Parameters.Add("@Hash", System.Data.SqlDbType.VarChar).Value = hash;
            sqlCommand.Parameters.Add("@User_id", System.Data.SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            // The whole file is read into one byte array and sent as the Image parameter.
            sqlCommand.Parameters.Add("@Content", System.Data.SqlDbType.Image).Value = File.ReadAllBytes(filename);
            Sql.ExcuteNonQuery(sqlCommand);
            return 0;
        }

        public static int Download(string id, string filename)
        {
            if (!File.Exists(filename)) return DownloadFile(id, filename);

            string hash = ControlFunction.GetMD5HashFromFile(filename);
            string hashInDb = GetHashCode(id);
            if (hashInDb == hash) return 1;
            // A local file whose hash differs from the stored one is deleted before the stored
            // content is written.
            File.Delete(filename);
            return DownloadFile(id, filename);
        }

        public static string GetHashCode(string id)
        {
            SqlCommand sqlCommand = new SqlCommand("DriveHashCode");
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandTimeout = 6000000;
            sqlCommand.Parameters.Add("@Id", System.Data.SqlDbType.VarChar).Value = id;
            object hashCode = Sql.ExcuteScalar(sqlCommand);
            // Null or DBNull becomes an empty string; other values are trimmed before being
            // compared with the local hash.
            if (hashCode == null || hashCode == System.DBNull.Value) return "";
            return hashCode.ToString().Trim();
        }

        private static int DownloadFile(string id, string filename)
        {
            SqlCommand sqlCommand = new SqlCommand("DriveContent");
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandTimeout = 6000000;
            sqlCommand.Parameters.Add("@Id", System.Data.SqlDbType.VarChar).Value = id;
            object content = Sql.ExcuteScalar(sqlCommand);
            if (content == null || content == System.DBNull.Value) return -2;
            // The scalar is cast to a byte array and written in one call, replacing any existing
            // file.
            byte[] bytes = (byte[])content;
            File.WriteAllBytes(filename, bytes);
            return 0;
        }
    }
}
