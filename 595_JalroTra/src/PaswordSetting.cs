/*
 * Password policy read from name/value rows of a dmpass table and cached in one static instance.
 * The instance is loaded on first access to Setting, and Reset clears it so that the next access
 * reloads it. It also offers character-class checks, a static IsStrongPass that combines them, and
 * an MD5 hash that ignores case when the policy level is 0.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlClient;

namespace JalroTra
{
    public class PaswordSetting
    {
        /// <summary>
        /// Characters that count as special in the special-character checks.
        /// </summary>
        private static readonly char[] ListSpecialCharacters = "~`!@#$%^&*()_+|-=\\<>?,./;':[]{}"
            .ToCharArray();
        /// <summary>
        /// Cached policy; null means the next read of Setting runs Load.
        /// </summary>
        private static PaswordSetting _setting = null;
        /// <summary>
        /// These defaults apply when a key row is absent or Load fails before reaching it; only
        /// ErrorCount starts non-zero.
        /// </summary>
        public int MinLength = 0;
        public int MaxLength = 0;
        public int Level = 0;
        public int MinuteLock = 0;
        public int SpecialCharecter = 0;
        public int ChangePassLogin = 0;
        public int ChangePassAfter = 0;
        public bool IsNewPassword = false;
        public int ErrorCount = 5;

        #region Static
        /// <summary>
        /// The first read loads the policy, and later reads return the same object until Reset is
        /// called.
        /// </summary>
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
        public static void Reset()
        {
            _setting = null;
        }
        #endregion

        #region Methods

        /// <summary>
        /// True only when the string has both upper- and lowercase letters under current culture
        /// casing; e.g. "Abc" gives true, while "abc" and "123" give false.
        /// </summary>
        public bool IsHasUpperAndLower(String str)
        {
            if (str == str.ToUpper())
                return false;
            if (str == str.ToLower())
                return false;
            if (str.ToUpper() == str.ToLower())
                return false;
            return true;
        }
        /// <summary>
        /// True when lowercasing changes the string, meaning it has at least one uppercase letter.
        /// </summary>
        public bool IsHasUpper(String str)
        {
            if (str == str.ToLower())
                return false;
            return true;
        }

        public bool IsHasSpecialChar(String str)
        {
            return str.ToCharArray().Any(x => ListSpecialCharacters.Any(y => x == y));
        }
        /// <summary>
        /// Needs at least one digit and at least one non-digit; "abc1" gives true, while "123" and
        /// "" give false.
        /// </summary>
        public bool IsHasNumAndChar(String str)
        {
            char[] chas = str.ToCharArray();
            int nums = chas.Count(x => Char.IsDigit(x));
            if (nums == 0 || nums == chas.Length)
                return false;
            return true;
        }

        /// <summary>
        /// All three checks must pass, the same as the instance case, special-character and digit
        /// checks together; e.g. "Abc#12" passes and "abc#12" fails on case.
        /// </summary>
        public static bool IsStrongPass(String str)
        {
            //6	Phải có chữ Hoa và thường
            //7	Phải có ký tự đặc biệt
            //8	Phải có chữ và số
            if (str == str.ToUpper())
                return false;
            if (str == str.ToLower())
                return false;
            if (str.ToUpper() == str.ToLower())
                return false;
            if (!str.ToCharArray().Any(x => ListSpecialCharacters.Any(y => x == y)))
                return false;
            char[] chas = str.ToCharArray();
            int nums = chas.Count(x => Char.IsDigit(x));
            if (nums == 0 || nums == chas.Length)
                return false;
            return true;
        }

        public static PaswordSetting Load()
        {
            PaswordSetting s = new PaswordSetting();
            
            DataSet dt =null;
            // Returns rows only when the dmpass user table exists.
            string str = @"IF EXISTS(SELECT * FROM sys.objects WHERE name = 'dmpass' AND type = 'U')
	                                                        SELECT * FROM dmpass ORDER BY stt";
            // A failure in the query leaves dt null, so the loop below throws into the second
            // catch and the defaults are returned; err is never read.
            Exception err;
            try
            {
                dt  = Sql.ExcuteReader(new SqlCommand(str));
            }
            catch (Exception ex)
            {
                err = ex;
            }


            try
            {
                foreach (DataRow row in dt.Tables[0].Rows)
                {
                    string name = row["name"].ToString().Trim();
                    string v = row["value"].ToString().Trim();
                    switch (name)
                    {
                        // Names must match the constants exactly after trimming. An unparsable
                        // value makes TryParse write 0, which replaces a default such as
                        // ErrorCount 5.
                        case MinLengthConst: int.TryParse(v, out s.MinLength); break;
                        case MaxLengthConst: int.TryParse(v, out s.MaxLength); break;
                        case LevelConst: int.TryParse(v, out s.Level); break;
                        case MinuteLockConst: int.TryParse(v, out s.MinuteLock); break;
                        case ChangePassAfterConst: int.TryParse(v, out s.ChangePassAfter); break;
                        case ChangePassLoginConst: int.TryParse(v, out s.ChangePassLogin); break;
                        case ErrorCountConst: int.TryParse(v, out s.ErrorCount); break;
                    }
                }
                // A positive Level overrides the stored minimum length: level 1 gives 3 and level
                // 2 or higher gives 8. Level 0 or negative keeps the table value.
                if (s.Level > 0)
                {
                    if (s.Level < 2)
                        s.MinLength = 3;
                    else s.MinLength = 8;
                }

                // IsNewPassword is true only when the userinfo table has a strongpas column.
                str = @"SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'userinfo' AND COLUMN_NAME = 'strongpas'";
                dt = Sql.ExcuteReader(new SqlCommand(str));
                s.IsNewPassword = dt.Tables[0].Rows.Count>0;

            }
            catch (Exception ex)
            {
                // Errors are swallowed, and values already read stay set.
                err = ex;
            }
            return s;
        }

        /// <summary>
        /// Reading Setting may trigger Load. Level 0 lowercases the input so the hash ignores case.
        /// The UTF-16 bytes are hashed with MD5 and returned as hyphen-separated hex pairs, 47
        /// characters for the 16 bytes.
        /// </summary>
        static string Encrypt(string password)
        {
            if (Setting.Level == 0)
                password = password.ToLower();
            var clearBytes = new UnicodeEncoding().GetBytes(password);
            byte[] hashedBytes = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(clearBytes);
            return BitConverter.ToString(hashedBytes);
        }
        #endregion
        #region constance
        /// <summary>
        /// Kỉ tự nhỏ nhất
        /// </summary>
        private const string MinLengthConst = "MINLEN";
        /// <summary>
        /// Kí tự lớn nhất
        /// </summary>
        private const string MaxLengthConst = "MAXLEN";
        /// <summary>
        /// Độ mạnh của mật khẩu
        /// </summary>
        private const string LevelConst = "LEVEL";
        /// <summary>
        /// thời gian khóa mật khẩu
        /// </summary>
        private const string MinuteLockConst = "MINUTELOCK";
        /// <summary>
        /// So tuan se bat doi mat khau
        /// </summary>
        private const string ChangePassAfterConst = "CHANGEPASSAFTER";
        /// <summary>
        /// Bat doi mat khau khi login
        /// </summary>
        private const string ChangePassLoginConst = "CHANGEPASSLOGIN";
        /// <summary>
        /// So lan nhap sai
        /// </summary>
        private const string ErrorCountConst = "ERRCOUNT";
        #endregion
    }
}
