/*
 * Gives weekday names, in Vietnamese for codes equal to VIETNAMESE ignoring case and in English
 * otherwise. The index runs from 1 to 7 starting at Sunday, e.g. 2 gives Monday, and other values
 * throw IndexOutOfRangeException.
 */
namespace TalraLix.Res
{
    using System;
    using System.ComponentModel;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class Weeks
    {
        private static readonly string[] VWEEKS = "Chủ nhật;Thứ 2;Thứ 3;Thứ 4;Thứ 5;Thứ 6;Thứ 7".Split(';');
        private static readonly string[] EWEEKS = "Sunday;Monday;Tuesday;Wednesday;Thursday;Friday;Saturday".Split(';');
        private string Lan = Languages.VIETNAMESE;

        public Weeks(string lan)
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

        public static string GetName(string lan, int index)
        {
            if (Languages.VIETNAMESE.Equals(lan, StringComparison.OrdinalIgnoreCase))
                return VWEEKS[index - 1];
            return EWEEKS[index - 1];
        }
    }
}
