/*
 * Holds the database connection settings as static properties shared by the whole program. It
 * builds a cached connection string from them and saves or loads them as a four-line text file.
 * Login edits the properties, and Program reads ConnectString for its own connection and for the
 * executables it starts. The password is stored DPAPI-protected for the current user. A stored
 * value that cannot be unprotected goes through a character XOR instead.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Data.SqlClient;

namespace UpdateNew
{
    public class SettingInfo
    {
        private static string _conn = "";
        /// <summary>
        /// The name is relative, so the file resolves against the current working directory, not
        /// the executable's folder.
        /// </summary>
        private static readonly string FileName = "Login.txt";

        public static string Server { get; set; }
        public static string User { get; set; }
        public static string Password { get; set; }
        public static string Database { get; set; }
        public static bool IntegratedSecurity { get; set; }
        public static string ConvertType { get; set; }

        /// <summary>
        /// Defaults for server and database, used until Load or Login replaces them.
        /// </summary>
        static SettingInfo()
        {
            Server = ".\\FastAccounting";
            Database = "FA11";
        }

        /// <summary>
        /// The built string is cached until the setter runs. The setter ignores its value and only
        /// clears the cache, so assign any value after changing the properties. Login assigns ""
        /// first, and the next read rebuilds from the new fields.
        /// </summary>
        public static string ConnectString
        {
            get
            {
                if (_conn != "")
                {
                    return _conn;
                }

                SqlConnectionStringBuilder _builder = new SqlConnectionStringBuilder();
                _builder.InitialCatalog = Database;
                _builder.DataSource = Server;

                // SQL login puts User and Password into the string. Integrated security leaves
                // them out.
                if (IntegratedSecurity == false)
                {
                    _builder.UserID = User;
                    _builder.Password = Password;
                }
                else
                {
                    _builder.IntegratedSecurity = true;
                }

                _conn = _builder.ConnectionString;

                return _conn;
            }
            set
            {
                _conn = "";
            }
        }

        /// <summary>
        /// XORs each character with a repeating key chosen by position (index modulo key length).
        /// Empty or null input becomes three spaces, and other input is trimmed first.
        /// </summary>
        static string Encode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "   ";
            }
            else
            {
                value = value.Trim();
            }

            // Placeholder key
            int[] key = new int[] { 1, 2, 3, 4, 5 };
            char[] c = value.ToCharArray();

            // Xor
            c = c.Select((x, i) => (char)(x ^ key[i % key.Length])).ToArray();

            string newpass = new string(c);

            return newpass;
        }

        static string Protect(string value)
        {
            value = string.IsNullOrEmpty(value) ? "" : value.Trim();
            // DPAPI with CurrentUser scope means only the same Windows user can unprotect the
            // result. It is Base64-encoded so it fits on one text line.
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        static string Unprotect(string value)
        {
            try
            {
                // Bad Base64 or data that cannot be unprotected falls through to Encode applied to
                // the raw line.
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(value ?? ""), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return Encode(value);
            }
            catch (CryptographicException)
            {
                return Encode(value);
            }
        }

        public static void Save()
        {
            string pass = Protect(Password);

            // The line order Server, User, protected password, Database is what Load expects.
            // IntegratedSecurity is not written.
            File.WriteAllLines(FileName, new string[] { Server, User, pass, Database });
        }

        public static void Load()
        {
            try
            {
                if (!File.Exists(FileName))
                {
                    return;
                }

                string[] lines = File.ReadAllLines(FileName);
                // Files with fewer than four lines are ignored, as are any extra lines. An
                // exception partway leaves whichever properties were already assigned.
                if (lines.Length < 4)
                {
                    return;
                }

                Server = lines[0];
                User = lines[1];
                string pass = Unprotect(lines[2]);
                Password = pass;
                Database = lines[3];
            }
            catch (Exception)
            {
            }
        }

    }
}
