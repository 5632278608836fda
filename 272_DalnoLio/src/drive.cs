/*
 * Keeps files in the database under an id, using stored procedures and an MD5 hash to skip
 * transfers when the local file already matches. Upload returns -1 for a missing local file, 1
 * when hashes match and 0 after sending; Download uses DownloadFile for the content. GetHashCode
 * returns the stored hash trimmed, or an empty string when none comes back.
 */
using System;
using System.Data.SqlClient;
using System.IO;

namespace DalnoLio
{
    public class Drive
    {
        public static void OpenFile(string filename)
        {
            if (!File.Exists(filename)) return;
            System.Diagnostics.Process.Start(filename);
        }

        public static int Upload(string id, string filename)
        {
            if (!File.Exists(filename)) return -1;

            SqlCommand cm = new SqlCommand("DriveUpload");
            cm.CommandType = System.Data.CommandType.StoredProcedure;
            // Timeout is in seconds, as for any SqlCommand.
            cm.CommandTimeout = 6000000;
            string filehash = Sys.Data.GetMD5HashFromFile(filename);
            string dbhash = GetHashCode(id);
            // The hash is checked before any parameter is built; the string comparison is exact,
            // so both hashes must be in the same text form.
            if (dbhash == filehash) return 1; //不需要存檔

            cm.Parameters.Add("@Id", System.Data.SqlDbType.VarChar).Value = id;
            cm.Parameters.Add("@Hash", System.Data.SqlDbType.VarChar).Value = filehash;
            // Needs at least one row in UserInfo; the user id comes from the first.
            cm.Parameters.Add("@User_id", System.Data.SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            // The whole file is read into memory and sent as one Image parameter.
            cm.Parameters.Add("@Content", System.Data.SqlDbType.Image).Value = File.ReadAllBytes(filename);
            Sql.ExcuteNonQuery(cm);

            return 0;
        }

        /// <summary>
        /// Returns 1 if the local file already matches the stored hash. Otherwise it fetches the
        /// content: -2 if nothing is stored, 0 after writing. An existing file is deleted only once
        /// content has been fetched, so a -2 result leaves the local file in place.
        /// </summary>
        public static int Download(string id, string filename)
        {
            if (!File.Exists(filename)) return DownloadFile(id, filename);

            string filehash = Sys.Data.GetMD5HashFromFile(filename);
            string dbhash = GetHashCode(id);
            if (dbhash == filehash) return 1; //不需要存檔

            return DownloadFile(id, filename);
        }

        /// <summary>
        /// Static and taking an id, so it is a separate overload and does not override
        /// object.GetHashCode().
        /// </summary>
        public static string GetHashCode(string id)
        {
            SqlCommand cm = new SqlCommand("DriveHashCode");
            cm.CommandType = System.Data.CommandType.StoredProcedure;
            cm.CommandTimeout = 6000000;
            cm.Parameters.Add("@Id", System.Data.SqlDbType.VarChar).Value = id;
            object cv = Sql.ExcuteScalar(cm);

            if (cv == null || cv == DBNull.Value) return "";
            return cv.ToString().Trim();
        }

        private static int DownloadFile(string id, string filename)
        {
            SqlCommand cm = new SqlCommand("DriveContent");
            cm.CommandType = System.Data.CommandType.StoredProcedure;
            cm.CommandTimeout = 6000000;
            cm.Parameters.Add("@Id", System.Data.SqlDbType.VarChar).Value = id;
            object cv = Sql.ExcuteScalar(cm);
            if (cv == null || cv == DBNull.Value) return -2;

            byte[] content = (byte[])cv;
            // Runs only after non-null content was fetched; File.Delete does not throw for a
            // missing file, so the first-download path also works.
            File.Delete(filename);
            File.WriteAllBytes(filename, content);

            return 0;
        }
    }
}
