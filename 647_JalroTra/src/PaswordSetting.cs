/*
 * Holds the password policy, loaded once from the dmpass table and cached in a static field until
 * Reset clears it, so the next read of Setting loads it again. Load maps name/value rows onto the
 * public fields, derives MinLength from Level and detects whether userinfo has a strongpas column.
 * The Has methods test candidate passwords against character-class rules, and Encrypt turns a
 * password into an MD5 hex string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace JalroTra
{
    public class PaswordSetting
    {
        public static PaswordSetting Setting
        {
            get
            {
                if (_setting != null)
                    return _setting;
                _setting = Load();
                return _setting;
            }
        }

        public int MinLength = 0;
        public int MaxLength = 0;
        public int Level = 0;
        public int MinuteLock = 0;
        /// <summary>
        /// Defaults to 5 when no ERRCOUNT row is read.
        /// </summary>
        public int ErrorCount = 5;
        public int SpecialCharecter = 0;


        public int ChangePassLogin = 0;
        public int ChangePassAfter = 0;
        public bool IsNewPassword = false;

        private static readonly char[] ListSpecialCharacters = "~`!@#$%^&*()_+|-=\\<>?,./;':[]{}".ToCharArray();

        public static void Reset()
        {
            _setting = null;
        }

        public bool IsHasUpperAndLower(string str)
        {
            // True only when the text contains both a lowercase and an uppercase letter, because
            // it must change under both conversions. For example, "aB" gives true and "ab" gives
            // false.
            return (str != str.ToUpper()) && (str != str.ToLower()) && (str.ToUpper() != str.ToLower());
        }

        public bool IsHasUpper(string str)
        {
            // True when lowercasing changes the text, meaning at least one uppercase letter is
            // present. "abc1" gives false.
            return !(str == str.ToLower());
        }

        public bool IsHasSpecialChar(string str)
        {
            // Only characters from ListSpecialCharacters count, so a space or an accented letter
            // doesn't.
            return str.ToCharArray().Any(x => ListSpecialCharacters.Any(y => x == y));
        }

        public bool IsHasNumAndChar(string str)
        {
            var charArr = str.ToCharArray();

            var numNum = charArr.Count(x => char.IsDigit(x));

            // Requires at least one digit and at least one non-digit. For example, "123" and an
            // empty string give false, and "a1" gives true.
            if (numNum == 0 || numNum == charArr.Length)
                return false;

            return true;
        }

        public static PaswordSetting Load()
        {
            var result = new PaswordSetting();
            DataSet ds = null;
            // The rows are selected only if a user table named dmpass exists, and they are read in
            // stt order.
            var sql = "IF EXISTS(SELECT * FROM sys.objects WHERE name = 'dmpass' AND type = 'U')\r\n\t                                                        SELECT * FROM dmpass ORDER BY stt";
            try
            {
                ds = Sql.ExcuteReader(new SqlCommand(sql));
            }
            catch (Exception)
            {
            }
            // Any failure here, including a null ds after a failed first query, leaves the
            // defaults already in result.
            try
            {
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    var name = r["name"].ToString().Trim();
                    var value = r["value"].ToString().Trim();
                    switch (name)
                    {
                        case "MINLEN":
                            int.TryParse(value, out result.MinLength);
                            break;
                        case "MAXLEN":
                            int.TryParse(value, out result.MaxLength);
                            break;
                        case "LEVEL":
                            int.TryParse(value, out result.Level);
                            break;
                        case "MINUTELOCK":
                            int.TryParse(value, out result.MinuteLock);
                            break;
                        case "CHANGEPASSAFTER":
                            int.TryParse(value, out result.ChangePassAfter);
                            break;
                        case "CHANGEPASSLOGIN":
                            int.TryParse(value, out result.ChangePassLogin);
                            break;
                        case "ERRCOUNT":
                            int.TryParse(value, out result.ErrorCount);
                            break;
                    }
                }
                // A positive Level overrides MINLEN: level 1 forces a minimum of 3 characters, and
                // level 2 or higher forces 8.
                if (result.Level > 0)
                {
                    if (result.Level < 2)
                    {
                        result.MinLength = 3;
                    }
                    else
                    {
                        result.MinLength = 8;
                    }
                }
                // kiểm tra colum strongpas có trong bảng userinfo hay chưa
                sql = @"SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'userinfo' AND COLUMN_NAME = 'strongpas'";
                ds = Sql.ExcuteReader(new SqlCommand(sql));
                result.IsNewPassword = ds.Tables[0].Rows.Count > 0;
            }
            catch (Exception)
            {
            }
            return result;
        }

        private static string Encrypt(string password)
        {
            // At Level 0 passwords are lowercased before hashing, which makes them
            // case-insensitive.
            if (Setting.Level == 0)
                password = password.ToLower();
            var data = new UnicodeEncoding().GetBytes(password);
            var hashData = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(data);
            // The hash is computed over UTF-16 bytes and returned as dash-separated hex pairs.
            return BitConverter.ToString(hashData);
        }

        private static PaswordSetting _setting = null;
    }
}
