/*
 * Gives month names and month-day phrases. Codes equal to VIETNAMESE, ignoring case, get
 * Vietnamese, and every other code, including DEFAULT and ENGLISH, gets English. The indexer
 * forwards to GetName with the language chosen at construction.
 */
namespace TalraLix.Res
{
    using System;
    using System.ComponentModel;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class Months
    {
        private static readonly string[] EMONTHS = "January;February;March;April;May;June;July;August;September;October;November;December".Split(';');
        private string Lan = Languages.VIETNAMESE;

        public Months(string lan)
        {
            Lan = lan;
        }

        public string this[int index]
        {
            get
            {
                return GetName(Lan, index);
            }
        }

        /// <summary>
        /// Vietnamese names are built from the number, so any index formats. English needs 1 to 12,
        /// e.g. 3 gives March, and other values throw IndexOutOfRangeException.
        /// </summary>
        public static string GetName(string lan, int index)
        {
            if (Languages.VIETNAMESE.Equals(lan, StringComparison.OrdinalIgnoreCase))
                return string.Format("Tháng {0}", index);
            return EMONTHS[index - 1];
        }

        /// <summary>
        /// In English, month 3 and day 22 give "March 22nd".
        /// </summary>
        public static string GetFormat(string lan, int month, int day)
        {
            if (Languages.VIETNAMESE.Equals(lan, StringComparison.OrdinalIgnoreCase))
                return string.Format("Ngày {0} Tháng {1}", day, month);

            return EMONTHS[month - 1] + " " + GetDayInMonth(lan, day);

        }

        /// <summary>
        /// The suffix depends on the day alone: 1, 21 and 31 take st, 2 and 22 take nd, 3 and 23
        /// take rd, and all others take th, e.g. 12 gives 12th.
        /// </summary>
        public static string GetDayInMonth(string lan, int day)
        {
            switch (day)
            {
                case 1: return "1st";
                case 2: return "2nd";
                case 3: return "3rd";
                case 21: return "21st";
                case 22: return "22nd";
                case 23: return "23rd";
                case 31: return "31st";
                default:
                    return string.Format("{0}th", day);
            }
        }


    }
}
