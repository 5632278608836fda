/*
 * Holds helpers used by data grids and the login code. NegativeSumSummaryCalculator reshapes an
 * Infragistics sum according to ValueOption. NotNullConverter turns a string into a bool for
 * bindings. PaswordSetting loads password rules from the dmpass table once and caches them in a
 * static field until Reset is called, and it offers checks on a password's characters.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Data;
using System.Data.SqlClient;

using Infragistics.Windows.DataPresenter;

namespace DalnoLio
{
    public class NegativeSumSummaryCalculator : SumSummaryCalculator
    {
        public override object EndCalculation(SummaryResult summaryResult)
        {
            // The base sum is unboxed as decimal, so the summarised field must yield decimal
            // values.
            decimal decValue = (decimal)base.EndCalculation(summaryResult);
            // For a sum of -5: ABS gives 5, Negative -5, NegativeAndInverse 5, Positive 0, Inverse
            // 5. For 7: ABS 7, Negative 0, NegativeAndInverse 0, Positive 7, Inverse -7.
            switch(ValueOption)
            {
                case NegativeSumType.ABS:
                    return Math.Abs(decValue);
                case NegativeSumType.Negative:
                    return decValue < 0 ? decValue : 0;
                case NegativeSumType.NegativeAndInverse:
                    return decValue < 0 ? -decValue : 0;
                case NegativeSumType.Positive:
                    return decValue > 0 ? decValue : 0;
                case NegativeSumType.Inverse:
                    return -decValue;
            }
            // Any ValueOption not listed above returns the plain sum.
            return decValue;
        }

        public NegativeSumType ValueOption { get; set; }
    }

    public class NotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True only for a non-empty string; null and non-string values give false.
            return !string.IsNullOrEmpty(value as string);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string);
        }
    }
    public class PaswordSetting
    {
        /// <summary>
        /// Zero means the rule was not loaded. ErrorCount starts at 5 unless the table overrides
        /// it.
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
        private static readonly char[] ListSpecialCharacters = "~`!@#$%^&*()_+|-=\\<>?,./;':[]{}".ToCharArray();

        public static PaswordSetting Setting
        {
            // Loads lazily on first access and reuses the cached instance until Reset clears it.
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
        
        public bool IsHasUpperAndLower(string str)
        {
            // Returns false when the string is all upper case, all lower case, or has no letters
            // that change case. For example "abc" and "12#" give false, while "Ab1" gives true.
            if (str == str.ToUpper())
                return false;
            if (str == str.ToLower())
                return false;
            if (str.ToUpper() == str.ToLower())
                return false;
            return true;
        }
        public bool IsHasUpper(string str)
        {
            // True when lowercasing changes the string, meaning at least one upper-case letter is
            // present.
            if (str == str.ToLower())
                return false;
            return true;
        }
        public bool IsHasSpecialChar(string str)
        {
            return str.ToCharArray().Any(x => ListSpecialCharacters.Any(y => x == y));
        }
        public bool IsHasNumAndChar(string str)
        {
            var t = str.ToCharArray();
            int countDigit = t.Count(x => char.IsDigit(x));
            // Needs at least one digit and at least one non-digit: "abc1" passes, while "123" and
            // "" fail.
            if (countDigit == 0 || countDigit == t.Length)
                return false;
            return true;
        }
        /// <summary>
        /// Combines the mixed-case, special-character and digit-plus-non-digit checks into one
        /// static test. For example "Abc#12" passes, and "abc#12" fails for lacking upper case.
        /// </summary>
        public static bool IsStrongPass(string str)
        {
            if (str == str.ToUpper())
                return false;
            if (str == str.ToLower())
                return false;

            if (str.ToUpper() == str.ToLower())
                return false;

            if (str.ToCharArray().Any(x => ListSpecialCharacters.Any(y => x == y)) == false)
                return false;

            var t = str.ToCharArray();
            int countDigit = t.Count(x => char.IsDigit(x));
            if (countDigit == 0 || countDigit == t.Length)
                return false;
            return true;
        }
        static PaswordSetting _setting = null;
        public static PaswordSetting Load()
        {
            PaswordSetting result = new PaswordSetting();
            DataSet ds = null;
            // The IF EXISTS guard means no result set comes back when dmpass is absent. Tables[0]
            // then fails below, and the defaults are returned.
            string sql = @"IF EXISTS(SELECT * FROM sys.objects WHERE name = 'dmpass' AND type = 'U')
	                                                        SELECT * FROM dmpass ORDER BY stt";
            try
            {
                // A failed query leaves ds null. The foreach then throws inside the next try, so
                // every setting keeps its default.
                ds = Sql.ExcuteReader(new SqlCommand(sql));
            }
            catch (Exception) { }
            try
            {
                foreach(DataRow r in ds.Tables[0].Rows)
                {
                    string name = r["name"].ToString().Trim();
                    string vl = r["value"].ToString().Trim();
                    // Rows are read in stt order, so a repeated name is won by its last row.
                    // Unknown names are ignored. A value that fails int.TryParse sets its field to
                    // 0, which also overrides ErrorCount's default of 5.
                    switch(name)
                    {
                        case "MINLEN":
                            int.TryParse(vl, out result.MinLength);
                            break;
                        case "MAXLEN":
                            int.TryParse(vl, out result.MaxLength);
                            break;
                        case "LEVEL":
                            int.TryParse(vl, out result.Level);
                            break;
                        case "MINUTELOCK":
                            int.TryParse(vl, out result.MinuteLock);
                            break;
                        case "CHANGEPASSAFTER":
                            int.TryParse(vl, out result.ChangePassAfter);
                            break;
                        case "CHANGEPASSLOGIN":
                            int.TryParse(vl, out result.ChangePassLogin);
                            break;
                        case "ERRCOUNT":
                            int.TryParse(vl, out result.ErrorCount);
                            break;
                    }
                }
                // A positive LEVEL overrides MINLEN: Level 1 forces 3, and Level 2 or more forces
                // 8. A Level of 0 or less keeps the loaded minimum.
                if(result.Level > 0)
                {
                    if (result.Level < 2)
                        result.MinLength = 3;
                    else
                        result.MinLength = 8;
                }
                sql = @"SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'userinfo' AND COLUMN_NAME = 'strongpas'";
                ds = Sql.ExcuteReader(new SqlCommand(sql));
                // True when userinfo has a strongpas column. If this query fails, it stays false
                // while the values loaded above are kept.
                result.IsNewPassword = ds.Tables[0].Rows.Count > 0;
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
    
}
