/*
 * Helpers for the password change: they parse the current connection string, check password
 * strength, run ALTER LOGIN against master, and save or load an info file. The file holds text
 * XOR-encoded with a short repeating key and then Base64-encoded over UTF-16 bytes. Load reverses
 * Save by decoding the Base64 and applying the XOR again.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Text;
using System.IO;

using JalroTra;

namespace SmChangeSqlPass
{
    sealed class SysSql
    {
        /// <summary>
        /// Never throws: on empty or unparsable input the array comes back with three null entries.
        /// </summary>
        internal static string[] ExtractP(string str)
        {
            var ret = new string[3];
            if (string.IsNullOrEmpty(str))
                return ret;

            try
            {
                var sqlconn = new SqlConnectionStringBuilder(str);
                ret[0] = sqlconn.DataSource;
                ret[1] = sqlconn.UserID;
                ret[2] = sqlconn.Password;
                return ret;
            }
            catch (Exception)
            {
            }
            return ret;
        }
        /// <summary>
        /// Returns a slice of the fixed key whose start is length mod 5 (0 to 4) and whose size is
        /// length mod 8 plus 5 (5 to 12). A negative value, or one longer than the key, becomes 10,
        /// which gives start 0 and size 7. For 27 the result is the 8 characters starting at index
        /// 2.
        /// </summary>
        internal static string GetNone(int length)
        {

            string sqlkey = "3a9f1q3fx1vd5w94tre1fd3b1a3d5f6gf8hdh131vc3x4s6vcb313zx3df4fg6sxc3vc13xdf6g";
            if (length < 0 || length > sqlkey.Length)
                length = 10;
            var app = length % 5;
            var remove = length % 8;
            remove += 5;
            return sqlkey.Substring(app, remove);

    }

        internal static void Save(string str, string filename)
        {
            try
            {
                var str1 = Encode(str);
                File.WriteAllText(filename, Base64Encode(str1));
            }
            catch (Exception)
            {
            }

        }

        internal static string Load(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                    return "";

                var str1 = File.ReadAllText(filename);
                var str = Encode(Base64Decode(str1));

                return str;
            }
            catch (Exception)
            {
            }
            return "";
        }

        internal static bool CheckValid(string pass)
        {
            // Length is measured after trimming, so leading and trailing spaces do not count
            // toward the 8-character minimum.
            if (string.IsNullOrEmpty(pass) || pass.Trim().Length < 8)
                return false;

            return PaswordSetting.IsStrongPass(pass);
        }

        /// <summary>
        /// Returns 0 on success; otherwise it returns the stage reached. That is -1 before the
        /// connection is built, 1 if creating or opening it fails, and 2 if the command fails.
        /// </summary>
        internal static int ChangePass(string svr, string user, string passold, string passnew)
        {
            int no = -1;


            try
            {
                var sqlconn = new SqlConnectionStringBuilder();
                sqlconn.DataSource = svr;
                // Connects to master with the old password, so the login must still authenticate
                // with it.
                sqlconn.InitialCatalog = "master";
                sqlconn.UserID = user;
                sqlconn.Password = passold;

                // Doubling "]" keeps the login name inside its bracketed identifier, and doubling
                // "'" keeps each password inside its string literal. OLD_PASSWORD makes the server
                // verify the current password as well.
                string query = string.Format("ALTER LOGIN [{0}] WITH PASSWORD = '{1}' OLD_PASSWORD = '{2}';",
                    (user ?? "").Replace("]", "]]"),
                    (passnew ?? "").Replace("'", "''"),
                    (passold ?? "").Replace("'", "''"));
                no = 1;
                SqlConnection conn = new SqlConnection(sqlconn.ConnectionString);
                conn.Open();
                no = 2;
                SqlCommand command = new SqlCommand(query, conn);
                command.ExecuteNonQuery();
                conn.Close();
                no = 3;
            }
            catch (Exception)
            {
                return no;
            }

            return 0;

        }
        #region protect
        internal static string Base64Encode(string s)
        {
            // Encoding.Unicode is UTF-16, so Base64Decode must use the same encoding for the text
            // to round-trip.
            var b = Encoding.Unicode.GetBytes(s);
            return Convert.ToBase64String(b);
        }

        internal static string Base64Decode(string s)
        {
            var b = Convert.FromBase64String(s);
            return Encoding.Unicode.GetString(b);
        }

        /// <summary>
        /// XORs each character with the key entry at its index mod 8, after replacing null or empty
        /// input with eight spaces. Applying it twice with the same key restores the characters, as
        /// long as the trim removes nothing.
        /// </summary>
        internal static string Encode(string value)
        {
            if (string.IsNullOrEmpty(value))
                value = "        ";
            else
                value = value.Trim();

            var key = new [] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 }; // placeholder key
            var l = value.ToCharArray();
            l = l.Select((x, i) => (char)(x ^ key[i % key.Length]))
                 .ToArray();
            var ret = new string(l);
            return ret;
        }
        #endregion
    }

}
